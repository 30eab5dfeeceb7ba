using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Gardalor;
using Xunit;

namespace Backend.Tests
{
    // The guardian (036 RalraNo) as its program runs: it starts the server it watches (GalsaVel.exe beside it) when
    // none runs, and starts it again once it has ended.
    public class GuardianTests
    {
        private static readonly ProcessName ServerName = new ProcessName("GalsaVel.exe");

        [Fact]
        public void TheGuardianStartsTheServerAndStartsItAgainOnceItEnds()
        {
            var processes = new ProcessManager();
            var output = new StringBuilder();
            var guardian = new Process
            {
                StartInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RalraNo.exe") + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                }
            };
            guardian.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            guardian.Start();
            guardian.BeginOutputReadLine();
            try
            {
                var first = WaitForServer(processes, -1);
                first.Kill();
                first.WaitForExit(10000);
                var second = WaitForServer(processes, first.Id);
                Assert.NotEqual(first.Id, second.Id);
                lock (output)
                    Assert.Contains("GalsaVel.exe is started.", output.ToString());
            }
            finally
            {
                // With a timeout: the wait without one waits for the output's end, which the servers the guardian
                // started hold open.
                guardian.Kill();
                guardian.WaitForExit(10000);
                foreach (var server in processes.GetProcessesByName(ServerName))
                {
                    server.Kill();
                    server.WaitForExit(10000);
                }
            }
        }

        private static Process WaitForServer(ProcessManager processes, int endedId)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                var server = processes.GetProcessesByName(ServerName).FirstOrDefault(p => p.Id != endedId);
                if (server != null)
                    return server;
                Thread.Sleep(200);
            }
            throw new TimeoutException("The guardian started no server");
        }
    }
}
