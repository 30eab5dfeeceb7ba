namespace Gardalor.Archiving
{
    /// <summary>How the unified log search joins its category and event type filters.</summary>
    public enum ComparisonType
    {
        AND,
        OR,
    }
}
