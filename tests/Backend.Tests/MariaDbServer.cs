using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Backend.Tests
{
    // Debian's MariaDB server, started for one test on 127.0.0.1 (a free port, its own data directory; .ci/run installs
    // mariadb-server), ended and its directory removed on Dispose.
    internal sealed class MariaDbServer : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "mariadb-" + Guid.NewGuid().ToString("N"));
        private readonly Process _server;
        public readonly int Port;

        public MariaDbServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Run("mariadb-install-db", $"--no-defaults --datadir={_dir}/data --user=root --auth-root-authentication-method=normal --skip-test-db");
            _server = Process.Start(new ProcessStartInfo("mariadbd", $"--no-defaults --datadir={_dir}/data --user=root --port={Port} --bind-address=127.0.0.1 --socket={_dir}/sock") { UseShellExecute = false });
            var watch = Stopwatch.StartNew();
            while (!File.Exists(_dir + "/sock") && watch.ElapsedMilliseconds < 30000)
                System.Threading.Thread.Sleep(100);
        }

        /// <summary>Runs SQL as root through the server's socket.</summary>
        public void Sql(string sql)
        {
            Run("mariadb", $"--no-defaults -uroot --socket={_dir}/sock -e \"{sql}\"");
        }

        private static void Run(string file, string args)
        {
            var process = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, file + ": " + output);
        }

        public void Dispose()
        {
            _server.Kill();
            _server.WaitForExit();
            Directory.Delete(_dir, true);
        }
    }
}
