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
        DmpEventsInlcudesItems,
        // The next five: 108's QueryOptionsHelper (the face report's filters).
        /// <summary>Equal, the value going to the database as given (not converted for the column's type).</summary>
        UnevaluatedIsEqual,
        /// <summary>Not equal, the value going to the database as given.</summary>
        UnevaluatedIsNotEqual,
        /// <summary>LIKE against a pattern (e.g. "%ann%"), the value going to the database as given.</summary>
        UnevaluatedIsMatching,
        /// <summary>Between the two values of a Tuple&lt;object, object&gt;, both ends included (an age range).</summary>
        Between,
        /// <summary>The value is less than the column's, or the column holds none (NULL: saved before the field was).</summary>
        LessOrUnknown,
        /// <summary>NOT LIKE: the directions 091's unified search (AutoSearchLogic) leaves out.</summary>
        NotLike
    }
}
