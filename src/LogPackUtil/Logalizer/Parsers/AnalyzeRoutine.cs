/*
 * Parses an application's log folders whose timestamped names fall inside a date range into an
 * AppLogsStorage, with one sorted logging session per folder. ParseData selects the folders,
 * counts their files for progress and initializes ChannelIdMapper with them. For each folder it
 * then loads the GUID table for binary channel-info logs and parses each file with the parser that
 * ParserResolver picks from the file name. The resolver and its parser instances belong to this
 * object and are reused for every folder. ParseDataAsync runs the same work on a long-running
 * task.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Gardalor.Util;
using LogPackUtil.Logalizer.Common;
using LogPackUtil.Logalizer.Common.Enums;
using LogPackUtil.Logalizer.Common.LogRecords;

namespace LogPackUtil.Logalizer.Parsers
{
    public class AnalyzeRoutine
    {
        private readonly ParserResolver _parserResolver = new ParserResolver();
        private readonly GuidTableReader _guidTableReader = new GuidTableReader();

        private const string GuidsLogName = "guids.blog";

        public AppLogsStorage ParseData(AppLogsDescription appLogsDescription, CancellationToken token, IProgress<int> progress, DateTime startDateTime, DateTime endDateTime)
        {
            var destinationFolders = ParseHelper.GetFoldersInInterval(appLogsDescription.Folders, startDateTime, endDateTime);

            // Each folder is later listed with Directory.GetFiles as well, so each parsed file
            // advances progress by one step out of this total; with zero files no step is reported
            // and the division never runs.
            var totalCount = ParseHelper.GetLogFilesFromFolders(destinationFolders).Count;
            var tempCount = 0;

            Action progressChanged = () =>
            {
                // Integer percent of files finished: with 4 files it reports 25, 50, 75 and 100,
                // and the prefix increment counts the current file before dividing.
                progress.Report(++tempCount * 100 / totalCount);
            };

            ChannelIdMapper.Instance.Initialize(destinationFolders);

            var result = new AppLogsStorage(appLogsDescription.AppName);
            foreach (var folder in destinationFolders)
            {
                var loggingSession = ParseDataFromFolder(folder, token, progressChanged);
                result.AddLoggingSession(loggingSession);
            }

            return result;
        }

        private SortedSet<LogRecord> ParseDataFromFolder(string folder, CancellationToken token, Action progressChanged)
        {
            // Records are kept in LogRecord's sort order, and SortedSet.Add drops a record that
            // compares equal to one already present.
            var loggingSession = new SortedSet<LogRecord>();
            var logs = ParseHelper.GetFilesFromFolder(folder);
            ParseGuidsForBinaryLogs(logs);
            
            foreach (var log in logs)
            {
                // This check sits before each file and outside the try, so cancellation escapes as
                // OperationCanceledException instead of being logged like a parse failure.
                token.ThrowIfCancellationRequested();
                try
                {
                    foreach (var record in ParseLog(log))
                    {
                        loggingSession.Add(record);
                    }
                }
                catch (Exception e)
                {
                    // A file that fails is logged and skipped, and any records already added from
                    // it stay in the session.
                    e.LogHandled($"{Localization.Strings.LogPackUtil.Exceptions.CantParsingLog} {log} ");
                }
                finally
                {
                    // This also runs for failed files, so progress still reaches 100 percent.
                    progressChanged();
                }
            }
            return loggingSession;
        }

        public IEnumerable<LogRecord> ParseLog(string log)
        {
            if (!_parserResolver.TryGetParser(log, out var parser))
            {
                return new List<LogRecord>();
            }

            // The stream is disposed as soon as ParseLog returns, so a parser has to finish
            // reading it before returning its records.
            using (var data = ParseHelper.ReadLogToBytes(log))
            {
                return parser.ParseLog(data);
            }
        }

        private void ParseGuidsForBinaryLogs(List<string> logs)
        {
            // Picks the first file whose lower-cased path contains guids.blog; Find returns null
            // when there is none.
            var guids = logs.Find(s => s.ToLower().Contains(GuidsLogName));
            if (string.IsNullOrEmpty(guids))
            {
                //Log file isn't in this directory
                return;
            }

            var guidList = _guidTableReader.GetGuids(guids);
            // The table goes onto the resolver's shared BinaryChannelInfo parser, so a folder
            // without the file leaves that parser holding whatever table it already has.
            var binaryChannelInfoParser = _parserResolver.Parsers[LogType.BinaryChannelInfo];
            ((Parsers.BinaryChannelInfoLogParser)binaryChannelInfoParser).GuidsForParsing = guidList;
        }

        public Task<AppLogsStorage> ParseDataAsync(AppLogsDescription appLogsDescription, CancellationToken token, IProgress<int> progress, DateTime startDateTime, DateTime endDateTime)
        {
            // The token is not passed to StartNew; it is only observed inside ParseData, between
            // files.
            return Task.Factory.StartNew(() => ParseData(appLogsDescription, token, progress, startDateTime, endDateTime), TaskCreationOptions.LongRunning);
        }
    }
}
