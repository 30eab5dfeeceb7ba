/*
 * Reads a true or false motion flag from reply text. It returns null when the text does not
 * concern motion detection or carries no flag.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

internal static class MotionDetectionParser
{
    public static bool? ParseMotionDetection(string text)
    {
        if (!IntParser.Contains(text, "MotionDetection")) { return null; }
        var match = MotionDetectionRegex.Match(text);
        if (match.Success)
        {
            var detected = bool.Parse(match.Groups["value"].Value);
            return detected;
        }
        return null;
    }

    /// <summary>
    /// Either attribute order matches, and both alternatives fill the same value group. bool.Parse
    /// accepts any letter case, so Value="TRUE" Name="detected" gives true.
    /// </summary>
    private static readonly Regex MotionDetectionRegex = new Regex("(Name=\"detected\"\\s*Value=\"(?<value>true|false)\")|(Value=\"(?<value>true|false)\"\\s*Name=\"detected\")", RegexOptions.IgnoreCase);
    private static readonly List<string> AlarmInNotificationPropNames = new List<string> { "AlarmIn", "Alarm In" };
}
