using System;

public static partial class StringMatcher
{
    /// <summary>EqualsIgnoreCase under the name 006's RawEventParser calls (NumberParser.Eq: a topic or value compared whole).</summary>
    public static bool Eq(string first, string second)
    {
        return EqualsIgnoreCase(first, second);
    }
}
