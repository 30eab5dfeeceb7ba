using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Ionic.Zip;
using LogPackUtil;
using LogPackUtil.Logalizer.Analytics.Analyzers;
using LogPackUtil.Logalizer.Common;
using LogPackUtil.Logalizer.Common.LogRecords;
using LogPackUtil.Logalizer.Parsers;
using LogPackUtil.SystemInfos;
using Xunit;

namespace Backend.Tests
{
    // 067's log pack utility over logs made for the test in the programs' data folder (AppDataLocator): the pack its
    // view's pack command runs (LogPackUtilService, after the save dialog) and the analyser its log viewer runs.
    public class LogPackUtilTests
    {
        private static string MakeFolder(params string[] parts)
        {
            var path = Path.Combine(new[] { AppDataLocator.GetAppDataPath() }.Concat(parts).ToArray());
            Directory.CreateDirectory(path);
            return path;
        }

        [Fact]
        public void ThePackTakesTheRunsOfTheSpanAndTheNewestConfiguration()
        {
            var logs = MakeFolder("Logs");
            var backup = MakeFolder("Backup");
            var zip = Path.GetTempFileName();
            try
            {
                foreach (var run in new[] { "2026-01-01#10_00_00", "2026-01-05#10_00_00", "2026-01-10#10_00_00", "2026-01-20#10_00_00" })
                    File.WriteAllText(Path.Combine(MakeFolder("Logs", "Logs_Server", run), "Application.log"), run);
                foreach (var snapshot in new[] { "2026-01-02 10.00.00.000", "2026-01-04 10.00.00.000" })
                    File.WriteAllText(Path.Combine(MakeFolder("Backup", snapshot), "Server.SrvConf"), snapshot);

                var service = new LogPackUtilService(null, new ZippingService(), null, new SystemInfoSavers());
                typeof(LogPackUtilService).GetField("_endTimeLocal", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(service, new DateTime(2026, 1, 11));
                typeof(LogPackUtilService).GetMethod("Pack", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(service, new object[] { new DateTime(2026, 1, 6), true, false, zip });

                using (var archive = ZipFile.Read(zip))
                {
                    var files = archive.Entries.Where(e => !e.IsDirectory).Select(e => e.FileName).OrderBy(n => n).ToArray();
                    // The run going on at the span's start, the runs in it, and the newest snapshot.
                    Assert.Equal(new[]
                    {
                        "Backup/2026-01-04 10.00.00.000/Server.SrvConf",
                        "Logs_Server/2026-01-05#10_00_00/Application.log",
                        "Logs_Server/2026-01-10#10_00_00/Application.log"
                    }, files);
                }
            }
            finally
            {
                Directory.Delete(logs, true);
                Directory.Delete(backup, true);
                File.Delete(zip);
            }
        }

        [Fact]
        public void TheAnalyserReadsARunsRecordsInTimeOrderAndSumsUpTheProgram()
        {
            var root = MakeFolder("Logs", "Logs_Brirarel");
            try
            {
                var run = MakeFolder("Logs", "Logs_Brirarel", "2026-01-05#10_00_00");
                File.WriteAllText(Path.Combine(run, "!_System_!.log"),
                    "[2026-01-05 10:00:02;Main;Started]\nchannels: 2\n[2026-01-05 10:00:01;Main;Program name: Server]\n");
                File.WriteAllText(Path.Combine(run, "unknown.txt"), "not a log");
                MakeFolder("Logs", "Logs_Brirarel", "2026-02-01#10_00_00");

                var description = Assert.Single(new AppLogFinder().GetLocalAppsLogsDescriptions());
                Assert.Equal("Standalone", description.AppName);
                var progress = new List<int>();
                var storage = new AnalyzeRoutine().ParseData(description, CancellationToken.None, new SyncProgress(progress),
                    new DateTime(2026, 1, 1), new DateTime(2026, 1, 31));

                var records = Assert.Single(storage.LoggingSessions).Records.ToList();
                // In time order; a record's own lines give its description.
                Assert.Equal(new[] { "Program name: Server", "channels: 2" }, records.Select(r => r.Description.Trim()));
                Assert.Equal("Main", records[0].RecordThread);
                Assert.Equal(100, progress.Last());
                Assert.Contains("Program name: Server", new GeneralInfoAnalyzer().GetGeneralInfo(records));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        // Removing the text records of a run that has nothing else leaves no run behind.
        [Fact]
        public void RemovingTextRecordsDropsARunOfTextRecordsOnly()
        {
            var storage = new AppLogsStorage("Server");
            storage.AddLoggingSession(new SortedSet<LogRecord> { new LogRecord(new DateTime(2026, 1, 5, 10, 0, 1)), new LogRecord(new DateTime(2026, 1, 5, 10, 0, 2)) });

            storage.RemoveTextLogRecords();

            Assert.Empty(storage.LoggingSessions);
        }

        // A performance log without a header line: the columns are guessed from its first line, which is a sample too.
        [Fact]
        public void APerformanceLogWithoutAHeaderKeepsItsFirstSample()
        {
            var text = "05.01.2026 10:00:01 12 3 120 40 25\n05.01.2026 10:00:02 13 4 121 41 26\n";
            var records = new LogPackUtil.Logalizer.Parsers.Parsers.PerformanceLogParser()
                .ParseLog(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text)))
                .Cast<PerformanceLogRecord>().ToList();

            Assert.Equal(new[] { 25, 26 }, records.Select(r => r.ThreadCount));
        }

        private sealed class SyncProgress : IProgress<int>
        {
            private readonly List<int> _values;

            public SyncProgress(List<int> values)
            {
                _values = values;
            }

            public void Report(int value)
            {
                _values.Add(value);
            }
        }
    }
}
