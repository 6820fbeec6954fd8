// Stand-in for the conference server: run it as "dotnet run --project stubs/ConferenceServer -- PORT".
using System;
using System.Threading;

namespace ConferenceServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new ConferenceServer();
            var port = server.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
            Console.WriteLine("Conference server stand-in on http://127.0.0.1:{0}/ (Ctrl+C stops it)", port);
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.Wait();
            server.Stop();
        }
    }
}
