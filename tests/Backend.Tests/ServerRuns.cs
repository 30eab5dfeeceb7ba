using System;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.ConfigProviding;

namespace Backend.Tests
{
    // The main server's start goes on in the background after Run: without a licence key it sets the state Failed,
    // then reads its settings and opens its client-server port. A test goes on once both are done (two minutes at most:
    // a loaded machine is slow, not wrong).
    internal static class ServerRuns
    {
        internal static ServerStateHolder WaitForStart(ServiceRun run)
        {
            var state = run.Services.Resolve<ServerStateHolder>();
            var port = run.Services.Resolve<ISingleServerConfigReader>().GetServerPort();
            for (var i = 0; i < 1200; i++)
            {
                if (state.GetServerState() == ServerStates.Failed && Answers(port))
                    return state;
                Thread.Sleep(100);
            }
            throw new TimeoutException("The server's start did not end: " + state.GetServerState());
        }

        private static bool Answers(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect("127.0.0.1", port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
