/// <summary>Value extraction from header and SDP text under the name its callers use; LegacyStringHelper does the work.</summary>
public static class TextParser
{
    /// <summary>
    /// The text after key, between the first of startChars and the next of endChars (searched line by
    /// line, key ignoring case); empty when not found.
    /// </summary>
    public static string ExtractBetweenChars(string text, string key, char[] startChars, char[] endChars)
    {
#pragma warning disable 618
        return LegacyStringHelper.ExtractBetweenChars(text, key, startChars, endChars);
#pragma warning restore 618
    }

    /// <summary>The same extraction under the name most callers use, also as an extension of the text.</summary>
    public static string GetFieldValue(this string text, string key, char[] startChars, char[] endChars)
    {
        return ExtractBetweenChars(text, key, startChars, endChars);
    }

    /// <summary>The same extraction under the name the SDP and RTSP readers use (ConfigParser.ExtractValue).</summary>
    public static string ExtractValue(string text, string key, char[] startChars, char[] endChars)
    {
        return ExtractBetweenChars(text, key, startChars, endChars);
    }

    /// <summary>A track's control path put after the stream's path with one '/' between them, as the RTSP sessions
    /// address SETUP ("/live.sdp" and "trackID=1" give "/live.sdp/trackID=1"); AddressParser.CombineUrl does the same
    /// for an absolute base.</summary>
    public static string CombineUrl(string basePath, string relativePath)
    {
        return basePath.TrimEnd('/') + "/" + relativePath.TrimStart('/');
    }
}
