using System;

public static partial class StringMatcher
{
    /// <summary>Contains under the name the archive list readers call (IntParser/NumberParser.ContainsText).</summary>
    public static bool ContainsText(string source, string value)
    {
        return Contains(source, value);
    }
}
