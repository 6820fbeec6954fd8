/*
 * Starts one background thread the first time the singleton is used and runs a WPF Dispatcher loop
 * on it. Work posted to CallControllerWorkDispatcher then runs on that thread, one item at a time.
 */
using System.Threading;
using System.Windows.Threading;

namespace EasyVideoWin.Helpers
{
    /// <summary>
    /// Owns the worker thread on which the queued engine calls run, in order.
    /// </summary>
    class WorkerThreadManager
    {
        private static readonly WorkerThreadManager _instance = new WorkerThreadManager();

        private WorkerThreadManager()
        {
            using (ManualResetEventSlim started = new ManualResetEventSlim())
            {
                Thread thread = new Thread(() =>
                {
                    CallControllerWorkDispatcher = Dispatcher.CurrentDispatcher;
                    started.Set();
                    Dispatcher.Run();
                });
                thread.Name = "CallControllerWorker";
                // As a background thread it does not keep the process alive at exit.
                thread.IsBackground = true;
                thread.Start();
                // The constructor blocks until the thread has stored its Dispatcher, so Instance
                // never hands out a null CallControllerWorkDispatcher.
                started.Wait();
            }
        }

        public static WorkerThreadManager Instance
        {
            get { return _instance; }
        }

        public Dispatcher CallControllerWorkDispatcher { get; private set; }
    }
}
