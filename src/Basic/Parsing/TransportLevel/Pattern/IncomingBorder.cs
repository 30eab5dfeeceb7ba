namespace Basic.Parsing.TransportLevel.Pattern
{
    /// <summary>
    /// Which of the two patterns that frame a chunk a pattern parser hands on with the chunk.
    /// </summary>
    public enum IncomingBorder
    {
        NoBorders,
        First,
        Last,
        Both
    }
}
