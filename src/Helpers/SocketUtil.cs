/*
 * Checks whether a TCP server answers at a host and port. It starts a connection and waits at most
 * one second for it, and any failure is logged and reported as false rather than thrown.
 */
using log4net;
using System;
using System.Net.Sockets;
using System.Reflection;

namespace EasyVideoWin.Helpers
{
    static class SocketUtil
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const int CONNECT_TIMEOUT_IN_MILLISECONDS = 1000;

        /// <summary>
        /// Whether a TCP connection to host:port opens within a second.
        /// </summary>
        public static bool connectable(string host, int port)
        {
            using (TcpClient client = new TcpClient())
            {
                try
                {
                    // Wait gives false once the second passes without the connect finishing; a
                    // connect that fails surfaces from Wait as an exception and is handled below.
                    return client.ConnectAsync(host, port).Wait(CONNECT_TIMEOUT_IN_MILLISECONDS) && client.Connected;
                }
                catch (Exception e)
                {
                    log.InfoFormat("{0}:{1} is not connectable: {2}", host, port, e.Message);
                    return false;
                }
            }
        }
    }
}
