using System;

public static partial class StringMatcher
{
    /// <summary>Contains under the name 006's PanoramicModeResolver calls (IntParser.Matches: a substring check).</summary>
    public static bool Matches(string source, string value)
    {
        return Contains(source, value);
    }
}
