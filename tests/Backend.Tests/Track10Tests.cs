using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Gardalor.Analysis;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Debian's PostgreSQL server, started for one test on 127.0.0.1 (a free port, its own data directory, run as the
    // postgres user as the server refuses root), ended and its directory removed on Dispose.
    internal sealed class PostgreSqlServer : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "pg-" + Guid.NewGuid().ToString("N"));
        private readonly string _bin = Directory.GetDirectories("/usr/lib/postgresql").OrderBy(d => d).Last() + "/bin/";
        public readonly int Port;

        public PostgreSqlServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Directory.CreateDirectory(_dir);
            Run("chown", "postgres " + _dir);
            AsPostgres($"{_bin}initdb -D {_dir}/data -A trust -U postgres");
            AsPostgres($"{_bin}pg_ctl -D {_dir}/data -w -t 30 -l {_dir}/log -o \\\"-p {Port} -k {_dir} -c listen_addresses=127.0.0.1\\\" start");
        }

        private static void AsPostgres(string command)
        {
            Run("su", $"postgres -s /bin/sh -c \"{command}\"");
        }

        private static void Run(string file, string args)
        {
            var process = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            Assert.True(process.WaitForExit(60000), file + " did not end");
            Assert.True(process.ExitCode == 0, file + ": " + output);
        }

        public void Dispose()
        {
            try
            {
                AsPostgres($"{_bin}pg_ctl -D {_dir}/data -w -m immediate stop");
            }
            finally
            {
                Directory.Delete(_dir, true);
            }
        }
    }

    public class Track10Tests
    {
        private static object Create(string typeName, params object[] args)
        {
            var type = typeof(MotionObjectEvent).Assembly.GetType(typeName, true);
            return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
        }

        private static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);
        }

        private static MotionObjectEvent MotionObject(DateTime time, double l, double t, double r, double b, PossibleClasses kind)
        {
            return new MotionObjectEvent { EventTime = time, Id = Guid.NewGuid(), L = l, T = t, R = r, B = b, Data = new byte[] { 1, 2, 3 }, ObjType = (int)kind, Trackid = Guid.NewGuid() };
        }

        // 088's motion object store: the database and its tables made on first use, an object stored once its time's
        // partition is made (the first save says a partition is needed), and found again by channel, time, place and class.
        [Fact]
        public void MotionObjectStoreFindsStoredObjectsByPlaceAndClass()
        {
            using (var server = new PostgreSqlServer())
            {
                var config = ArchiveDatabaseConfig.CreateModbConfig("127.0.0.1", server.Port, "postgres", "");
                var connector = Create("PostgresConnector", config);
                Assert.True((bool)Call(Create("DatabaseInitializer", connector), "Initialize"));
                var repository = Create("MotionObjectRepository", connector);

                var channel = Guid.NewGuid();
                var now = DateTime.UtcNow;
                var person = MotionObject(now.AddSeconds(-20), 0.1, 0.1, 0.3, 0.6, PossibleClasses.Person);
                var car = MotionObject(now.AddSeconds(-10), 0.6, 0.5, 0.9, 0.8, PossibleClasses.Vehicle);

                var args = new object[] { channel, person, false };
                Assert.False((bool)Call(repository, "SaveMotionObject", args));
                Assert.True((bool)args[2]);
                Call(repository, "CreatePartitionTables", person.EventTime);
                foreach (var mo in new[] { person, car })
                {
                    args = new object[] { channel, mo, false };
                    Assert.True((bool)Call(repository, "SaveMotionObject", args));
                }

                var search = new InteractiveSearchParams
                {
                    ChannelParams = new List<InteractiveSearchChannelParams> { new InteractiveSearchChannelParams { Channel = channel, FromTime = now.AddMinutes(-1), ToTime = now } },
                    forward = true,
                    objectsNum = 10
                };
                var all = (List<FramePartLink>)Call(repository, "GetInteractiveSearchResult", new List<Guid> { channel }, search, DateTime.MinValue);
                Assert.Equal(new[] { person.Id, car.Id }, all.Select(link => link.id).ToArray());
                Assert.All(all, link => Assert.Equal(channel, link.srcid));

                search.place = new System.Windows.Rect(0, 0, 0.5, 1);
                var left = (List<FramePartLink>)Call(repository, "GetInteractiveSearchResult", new List<Guid> { channel }, search, DateTime.MinValue);
                Assert.Equal(new[] { person.Id }, left.Select(link => link.id).ToArray());

                search.place = new System.Windows.Rect(0, 0, 1, 1);
                search.IndexatorParams = new IndexatorSearchParams { TypeOfObjects = new List<PossibleClasses> { PossibleClasses.Vehicle } };
                var cars = (List<FramePartLink>)Call(repository, "GetInteractiveSearchResult", new List<Guid> { channel }, search, DateTime.MinValue);
                Assert.Equal(new[] { car.Id }, cars.Select(link => link.id).ToArray());

                var other = (List<FramePartLink>)Call(repository, "GetInteractiveSearchResult", new List<Guid> { Guid.NewGuid() }, search, DateTime.MinValue);
                Assert.Empty(other);
            }
        }
    }
}
