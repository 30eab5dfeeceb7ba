using System.Collections.Generic;

namespace CalneTia.Common
{
    /// <summary>
    /// Paired collections of access items and access groups
    /// </summary>
    public class EventCollections
    {
        /// <summary>
        /// Primary access items
        /// </summary>
        public List<AccessItem> PrimaryItems { get; set; }

        /// <summary>
        /// Primary access groups
        /// </summary>
        public List<AccessGroup> PrimaryLogs { get; set; }

        /// <summary>
        /// Secondary access items
        /// </summary>
        public List<AccessItem> SecondaryItems { get; set; }

        /// <summary>
        /// Secondary access groups
        /// </summary>
        public List<AccessGroup> SecondaryLogs { get; set; }
    }
}
