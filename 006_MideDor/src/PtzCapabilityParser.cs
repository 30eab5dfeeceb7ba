/*
 * Turns the text body of a PTZ capabilities response into a PtzCapabilities object. The body is
 * lowercased and each name=value line is reduced to its name. Each name in a fixed set of known
 * names then switches on matching flags. Parsing fails, leaving the result null, when the body is
 * empty or yields no names.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.PTZ;

internal static class PtzCapabilityParser
{
    /// <summary>
    /// Captures the word before an equals sign; the match needs at least one non-whitespace
    /// character after the equals sign on the same line, so names with empty values are not
    /// collected.
    /// </summary>
    private static readonly Regex CapabilityRegex = new Regex(@"(?<ptzCapabilityName>\w+)\s*=[ \t]*\S[^\r\n]*");

    /// <summary>
    /// Парсинг возможностей камеры
    /// </summary>
    /// <param name="response">Тело ответа PTZ/getCapabilities с пробелами</param>
    /// <param name="capabilities">Результат парсинга</param>
    public static bool TryParse(string response, out PtzCapabilities capabilities)
    {
        capabilities = null;
        Debug.Assert(response != null);

        if (string.IsNullOrEmpty(response))
            return false;

        // Lowercasing makes the exact-match Contains checks below case-insensitive, so the
        // literals they compare against must stay lowercase.
        string capabilitiesFromCamera = response.ToLowerInvariant();

        List<string> ptzCapabilities = GetCapabilityNames(capabilitiesFromCamera);
        // A non-empty body with no name=value lines still counts as a failure, and capabilities
        // stays null.
        if (ptzCapabilities.Count == 0)
            return false;

        capabilities = new PtzCapabilities();

        if (ptzCapabilities.Contains("continuouspantilt"))
        {
            capabilities.SupportedContiniousMoveDirections = (PanTiltDirection)255;
        }

        if (ptzCapabilities.Contains("continuouszoom"))
        {
            capabilities.ZoomSupports = true;
            capabilities.ContiniousZoomSupports = true;
        }

        if (ptzCapabilities.Contains("continuousfocus"))
        {
            capabilities.ManualFocusSupports = true;
            capabilities.ContiniousFocusSupports = true;
        }

        if (ptzCapabilities.Contains("continuousiris"))
        {
            capabilities.ManualIrisSupports = true;
        }

        if (ptzCapabilities.Contains("autofocus"))
        {
            capabilities.AutoFocusSupports = true;
        }

        // List.Contains compares whole names, so this matches only a capability named exactly
        // "light", not longer names that contain it.
        if (ptzCapabilities.Contains("light"))
            capabilities.InfraredLightSupports = true;

        if (ptzCapabilities.Contains("wiper"))
        {
            capabilities.WipersControlSupports = true;
        }

        return true;
    }

    private static List<string> GetCapabilityNames(string text)
    {
        MatchCollection matches = CapabilityRegex.Matches(text);
        List<string> list = new List<string>(matches.Count);
        foreach (Match item in matches)
        {
            string value = item.Groups["ptzCapabilityName"].Value;
            list.Add(value);
        }

        return list;
    }
}
