using System;

public static partial class StringMatcher
{
    /// <summary>ContainsIC under the name 006's drivers call (IntParser.ContainsIgnoreCase(reply, word): a camera reply
    /// tested for a word, ignoring case; BersanDeviceClient, CameraVideoConfigurator).</summary>
    public static bool ContainsIgnoreCase(string source, string value)
    {
        return ContainsIC(source, value);
    }
}
