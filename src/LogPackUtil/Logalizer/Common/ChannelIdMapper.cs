/*
 * Process-wide map from channel IDs to channel names, filled from server configuration logs.
 * Instance creates the single object lazily under a lock. Initialize reads each log file whose
 * path contains "ServerConfiguration" into memory, parses ID/name pairs and adds them.
 * GetNameOrGuid then looks names up, so it gives names only after Initialize has run, and further
 * Initialize calls add only IDs not yet present.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LogPackUtil.Logalizer.Parsers;
using LogPackUtil.Logalizer.Parsers.Parsers;

namespace LogPackUtil.Logalizer.Common
{
	public class ChannelIdMapper
    {
        private static ChannelIdMapper _instance;
        private static readonly object InstanceLocker;
        private readonly ConcurrentDictionary<string, string> _channelGuidToNameMap = 
            new ConcurrentDictionary<string, string>();
        private const string ServerConfigLog = "ServerConfiguration";

        static ChannelIdMapper()
        {
            InstanceLocker = new object();
        }

        public static ChannelIdMapper Instance
        {
            get
            {
                lock (InstanceLocker)
                {
                    // The lock is taken on every access, so two first calls cannot create two
                    // instances.
                    return _instance ?? (_instance = new ChannelIdMapper());
                }
            }
        }

        public void Initialize(IEnumerable<string> folders)
        {
            // The text is matched against the whole path, so a folder name containing it also
            // selects the file.
            IEnumerable<string> forestLogFiles = ParseHelper.GetLogFilesFromFolders(folders)
                .Where(log => log.Contains(ServerConfigLog));

            var parser = new ServerConfigurationLogParser();
            foreach (string channelConfigFile in forestLogFiles)
            {
                using (MemoryStream stream = ParseHelper.ReadLogToBytes(channelConfigFile))
                {
                    IEnumerable<KeyValuePair<string, string>> guidNamePairs = parser.ParseGuidNamePairs(stream);
                    foreach (KeyValuePair<string, string> pair in guidNamePairs)
                    {
                        // The first name seen for an ID wins, and later pairs with the same ID,
                        // from this file or another, are ignored.
                        _channelGuidToNameMap.TryAdd(pair.Key, pair.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the ID itself for an unknown ID.
        /// </summary>
        public string GetNameOrGuid(string guid)
        {
            string channelName;
            // On a miss the out value is left null, which triggers the fallback to the ID, while a
            // null ID makes ConcurrentDictionary throw ArgumentNullException.
            _channelGuidToNameMap.TryGetValue(guid, out channelName);
            return channelName ?? guid;
        }
    }
}
