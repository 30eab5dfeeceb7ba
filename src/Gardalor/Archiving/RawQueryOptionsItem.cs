using System;

namespace Gardalor.Archiving
{
    /// <summary>One comparison of a query: column ColIndex compared by DbDataComparisonTypes with Data.</summary>
    [System.Serializable]
    [GardalorSerializable]
    public class RawQueryOptionsItem
    {
        public int ColIndex;
        public ArchiveDbDataComparisonTypes DbDataComparisonTypes;
        public object Data;

        /// <summary>The SQL operator of the comparison.</summary>
        public string DbDataComparisonTypesString
        {
            get
            {
                switch (DbDataComparisonTypes)
                {
                    case ArchiveDbDataComparisonTypes.Equal:
                    case ArchiveDbDataComparisonTypes.UnevaluatedIsEqual:
                    case ArchiveDbDataComparisonTypes.EqualIn: return "=";
                    case ArchiveDbDataComparisonTypes.NotEqual:
                    case ArchiveDbDataComparisonTypes.UnevaluatedIsNotEqual: return "<>";
                    case ArchiveDbDataComparisonTypes.GreaterOrEqual: return ">=";
                    case ArchiveDbDataComparisonTypes.LessOrEqual: return "<=";
                    case ArchiveDbDataComparisonTypes.Less: return "<";
                    case ArchiveDbDataComparisonTypes.Like:
                    case ArchiveDbDataComparisonTypes.UnevaluatedIsMatching: return "LIKE";
                    case ArchiveDbDataComparisonTypes.NotLike: return "NOT LIKE";
                    case ArchiveDbDataComparisonTypes.DmpEventsInlcudesItems: return "CONTAINING";
                    default: throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
