/*
 * Plain data holder for a card holder record, which a PwEvent can carry. It holds name parts,
 * issue and expiry dates, the holder's cards as PwCard records, and several loosely typed fields
 * held as object, with no behavior of its own.
 */
using System;
using System.Collections.Generic;

namespace TelreVan.ProWatchDataObjects
{
    internal class PwBadge
    {
        #region Public Properties

        public string BadgeID { get; set; }

        public string LastName { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public DateTime IssueDate { get; set; }

        public DateTime ExpireDate { get; set; }

        public object BadgeType { get; set; }

        public object BadgeStatus { get; set; }

        public List<object> CustomBadgeFields { get; set; }

        public string RowVersion { get; set; }

        public List<PwCard> Cards { get; set; }

        public List<object> Partitions { get; set; }

        public object Note { get; set; }

        #endregion
    }
}
