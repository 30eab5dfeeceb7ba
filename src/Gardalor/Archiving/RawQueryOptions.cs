using System.Collections.Generic;

namespace Gardalor.Archiving
{
    /// <summary>
    /// A query on an archive event table: comparison groups (the items of a group are joined by OR, the groups by AND),
    /// the columns to order by (true: ascending), the new values of an UPDATE by column, and FIRST/SKIP.
    /// </summary>
    [System.Serializable]
    [GardalorSerializable]
    public class RawQueryOptions
    {
        private readonly List<List<RawQueryOptionsItem>> _comparisons = new List<List<RawQueryOptionsItem>>();

        public int? Limit;
        public int? Offset;
        public Dictionary<int, object> UpdateMap = new Dictionary<int, object>();
        public Dictionary<int, bool> OrderByMap = new Dictionary<int, bool>();

        /// <summary>The WHERE groups (joined by AND), each a list of conditions joined by OR.</summary>
        public List<List<RawQueryOptionsItem>> Comparisons
        {
            get { return _comparisons; }
        }

        public int ComparisonsCount
        {
            get { return _comparisons.Count; }
        }

        public List<RawQueryOptionsItem> GetComparison(int index)
        {
            return _comparisons[index];
        }

        /// <summary>Adds a comparison as a group of its own.</summary>
        public void AddComparison(int colIndex, ArchiveDbDataComparisonTypes comparisonType, object data)
        {
            _comparisons.Add(new List<RawQueryOptionsItem> { new RawQueryOptionsItem { ColIndex = colIndex, DbDataComparisonTypes = comparisonType, Data = data } });
        }

        /// <summary>
        /// Adds one group whose comparisons (column, type and value at the same position) are joined by OR. An empty list
        /// adds an empty group too ("an empty channel list adds an empty group", FirebirdArchiveDbManager): the table's
        /// WHERE then holds an empty condition, which the database refuses, so a search over no channels finds nothing.
        /// </summary>
        public void AddComparison(List<int> colIndices, List<ArchiveDbDataComparisonTypes> comparisonTypes, List<object> data)
        {
            var group = new List<RawQueryOptionsItem>();
            for (var i = 0; i < colIndices.Count; i++)
                group.Add(new RawQueryOptionsItem { ColIndex = colIndices[i], DbDataComparisonTypes = comparisonTypes[i], Data = data[i] });
            _comparisons.Add(group);
        }

        public void AddOrderBy(int colIndex, bool ascending)
        {
            OrderByMap[colIndex] = ascending;
        }
    }
}
