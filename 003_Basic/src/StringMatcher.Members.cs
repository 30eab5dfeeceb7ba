using System;

public static partial class StringMatcher
{
    /// <summary>Ordinal comparison ignoring case; two nulls are equal.</summary>
    public static bool EqualsIgnoreCase(string first, string second)
    {
        return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Whether source holds value anywhere, ignoring case (Contains under the name VideoStreamInfo calls).</summary>
    public static bool ContainsIC(string source, string value)
    {
        return Contains(source, value);
    }

    /// <summary>Whether source begins with value, ignoring case (as Contains does).</summary>
    public static bool StartsWith(string source, string value)
    {
        return source.StartsWith(value, StringComparison.OrdinalIgnoreCase);
    }
}
