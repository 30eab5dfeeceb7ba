/*
 * Extracts the value after the pbcurtimepos keyword in camera replies, as an integer or as a
 * 14-digit local time, after checking that the reply reports success.
 */
using System;
using System.Globalization;

static class ResponseParser
{
    // The header and SDP field lookup as the RTSP sessions call it; TextParser does the work.
    public static string GetFieldValue(string text, string key, char[] startChars, char[] endChars)
    {
        return TextParser.GetFieldValue(text, key, startChars, endChars);
    }

    public static int ParsePlaybackPosition(string response)
    {
        string fragmentIndex = Parse(response);

        int index = int.Parse(fragmentIndex);

        return index;
    }

    public static DateTime ParsePlaybackTime(string response)
    {
        string playTime = Parse(response);

        DateTime time = DateTime.ParseExact(playTime, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);

        return time;
    }

    static string Parse(string response)
    {
        // The three characters before the keyword must be "OK "; for "OK pbcurtimepos=17" the
        // value starts after the keyword and one separator, giving 17. A missing keyword makes
        // Substring throw ArgumentOutOfRangeException.
        int index = response.IndexOf("pbcurtimepos", StringComparison.InvariantCulture);

        string status = response.Substring(index - 3, 3);

        if (status != "OK ")
        {
            throw new InvalidOperationException($"Playback position operation failed. Status of response is not success: {response}");
        }

        int offset = index + "pbcurtimepos".Length + 1;

        string fragmentIndex = response.Substring(offset).TrimEnd();

        return fragmentIndex;
    }
}
