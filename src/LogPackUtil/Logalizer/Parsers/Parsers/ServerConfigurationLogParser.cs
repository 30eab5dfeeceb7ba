/*
 * Extracts channel name-to-identifier pairs from a text server configuration dump.
 * ParseGuidNamePairs looks for sections that begin at a line containing "CHANNEL_BINDINGS:" and
 * end before a line containing "USERS:". It passes every line in those sections to
 * GetGuigNamePair, which returns a default pair for any line that does not fit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor;
using LogPackUtil.Logalizer.Common.LogRecords;

namespace LogPackUtil.Logalizer.Parsers.Parsers
{
    public class ServerConfigurationLogParser
    {
        private static readonly char[] NewLineSeparator = { '\n', '\r' };
        private static readonly char[] CommaSeparator = { ',' };
        private static readonly char[] BracketAndColonSeparator = { ':', '(', ')' };

        public Dictionary<string, string> ParseGuidNamePairs(MemoryStream data)
        {
            Dictionary<string, string> guidNamePairs = new Dictionary<string, string>();
            var content = ParseHelper.ReadDataToEnd(data);

            if (!content.Any())
            {
                return guidNamePairs;
            }
            var lines = content.Split(NewLineSeparator, StringSplitOptions.RemoveEmptyEntries);

            if (!lines.Any())
            {
                return guidNamePairs;
            }

            int i = -1;
            while (++i <= lines.Length - 1)
            {
                if (lines[i].Contains("CHANNEL_BINDINGS:"))
                {
                    // The marker line itself is tested too. After this loop, i rests on the
                    // "USERS:" line, which the outer ++i then skips; a section with no end marker
                    // runs to the last line.
                    while (i < lines.Length && !lines[i].Contains("USERS:"))
                    {
                        var pair = GetGuigNamePair(lines[i]);
                        // A default KeyValuePair marks a line that held no pair, and only the
                        // first value seen for a given name is kept.
                        if (!pair.Equals(new KeyValuePair<string, string>()))
                        {
                            if (!guidNamePairs.ContainsKey(pair.Key))
                            {
                                guidNamePairs.Add(pair.Key, pair.Value);
                            }
                        }
                        i++;
                    }
                }
            }

            return guidNamePairs;
        }

        /// <summary>
        /// Takes the text before the first comma and splits it on ':', '(' and ')'. For example,
        /// "channelId(Main):1a2b, x" gives "channelId", "Main" and "1a2b", yielding key "Main" and
        /// value "1a2b". The name is trimmed of spaces but the identifier is not.
        /// </summary>
        public KeyValuePair<string, string> GetGuigNamePair(string str)
        {
            var commaSeparated = str.Split(CommaSeparator, StringSplitOptions.RemoveEmptyEntries);
            if (commaSeparated.Length < 2)
            {
                return new KeyValuePair<string, string>();
            }
            var parentesisSeparated = commaSeparated[0].Split(BracketAndColonSeparator, StringSplitOptions.RemoveEmptyEntries);
            if (parentesisSeparated.Length < 3 || !(parentesisSeparated[0].Contains("channelId")))
            {
                return new KeyValuePair<string, string>();
            }
            string name = parentesisSeparated[1].Trim(new[] { ' ' });
            string guid = parentesisSeparated[2];
            return new KeyValuePair<string, string>(name, guid);
        }
    }
}
