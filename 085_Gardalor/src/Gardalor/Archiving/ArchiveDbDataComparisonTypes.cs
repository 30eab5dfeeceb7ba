namespace Gardalor.Archiving
{
    /// <summary>How a column is compared in a query's WHERE clause (RawQueryOptionsItem).</summary>
    public enum ArchiveDbDataComparisonTypes
    {
        Equal,
        /// <summary>Equal to one of several values, each an item of one comparison group (joined by OR).</summary>
        EqualIn,
        NotEqual,
        GreaterOrEqual,
        LessOrEqual,
        Like,
        /// <summary>Between the two values of a Tuple&lt;object, object&gt;, both ends included.</summary>
        InRange,
        TokenPlaceHolder,
        FaceVectorPlaceHolder,
        Less,
        /// <summary>The column's text holds the value (the keywords of 074's receipt journal).</summary>
        DmpEventsInlcudesItems
    }
}
