/*
 * Keeps one process-wide registry of domain entries keyed by domain name. UpdateDomainNames
 * rebuilds the set of names and reuses existing entries, so a domain attached earlier survives.
 * UpdateDomains then attaches tree items to the entries whose names match. GetEntries hands out a
 * snapshot list.
 */
using System.Collections.Generic;
using System.Linq;
using ParsecPlugin.Parsec;

namespace ParsecPlugin
{
    static class ParsecChannelList
    {
        /// <summary>
        /// UpdateDomainNames replaces this dictionary as a whole rather than editing it in place.
        /// </summary>
        private static Dictionary<string, ParsecDomainEntry> _entries
            = new Dictionary<string, ParsecDomainEntry>();

        public static bool IsEmpty => _entries.Count == 0;

        public static void UpdateDomainNames(IList<string> domainNames)
        {
            var entries = new Dictionary<string, ParsecDomainEntry>();

            foreach (var domainName in domainNames)
            {
                // Names missing from the new list are dropped, and duplicate names collapse into
                // one entry. For example, old {A, B} and new [B, C]: B keeps its Domain, C gets a
                // fresh entry with no Domain, and A is gone.
                if (!_entries.TryGetValue(domainName, out var entry))
                {
                    entry = new ParsecDomainEntry { DomainName = domainName };
                }

                entries[domainName] = entry;
            }

            _entries = entries;
        }

        public static void UpdateDomains(IList<TreeItemTerritory> domains)
        {
            foreach (var domain in domains)
            {
                // A domain whose name is not a current entry is ignored. Calling again with the
                // same name overwrites the entry's Domain.
                if (_entries.TryGetValue(domain.Name, out var entry))
                {
                    entry.Domain = domain;
                }
            }
        }

        /// <summary>
        /// The values are copied into a new list, so later replacement of the dictionary does not
        /// change the caller's result.
        /// </summary>
        public static IList<ParsecDomainEntry> GetEntries() =>
            _entries.Values.ToList();
    }

    class ParsecDomainEntry
    {
        private string _domainName;
        private TreeItemTerritory _domain;

        public string DomainName
        {
            get { return _domainName; }
            set { _domainName = value; }
        }

        public TreeItemTerritory Domain
        {
            get { return _domain; }
            set { _domain = value; }
        }
    }
}
