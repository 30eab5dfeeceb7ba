using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reads camera replies of the form "OK pbcurtimepos=value"; the three characters before the key
/// must be "OK ".
/// </summary>
internal static class PlaybackPositionParser
{
    /// <summary>
    /// Parses the play time from the response.
    /// </summary>
    public static int ParsePlaybackInt(string xml)
    {
        var requireStr = GetRequireString(xml);
        // Throws FormatException if the value after the key is not an integer.
        var result = int.Parse(requireStr);
        return result;
    }

    /// <summary>
    /// Parses the time from the response formatted as 'yyyyMMddHHmmss'.
    /// The time zone of the result is set to local.
    /// </summary>
    public static DateTime ParsePlaybackTime(string xml)
    {
        var requireStr = GetRequireString(xml);
        var result = DateTime.ParseExact(requireStr, "yyyyMMddHHmmss", CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeLocal);
        return result;
    }

    /// <summary>
    /// Parses the result of command execute asnd returns the required substring.
    /// </summary>
    private static string GetRequireString(string response)
    {
        // If the key is missing, IndexOf returns -1 and Substring throws
        // ArgumentOutOfRangeException.
        var ind = response.IndexOf("pbcurtimepos", StringComparison.InvariantCulture);

        var status = response.Substring(ind - 3, 3);
        if (status != "OK ")
            throw new InvalidOperationException(
                $"Playback position operation failed. Status of response is not success: {response}");

        // Skips the key plus one separator character; trailing whitespace is trimmed.
        var begInd = ind + "pbcurtimepos".Length + 1;
        var result = response.Substring(begInd).TrimEnd();
        return result;
    }
}
