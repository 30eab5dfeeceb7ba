using System.Text.RegularExpressions;

/// <summary>
/// Text helpers for camera CGI replies (used by 7 drivers of 006).
/// </summary>
public static class ResponseDecoder
{
    /// <summary>
    /// The reply with every whitespace character taken out ("output1 = 0\r\n" gives "output1=0"),
    /// so the drivers' regexes match whatever spacing and line breaks the camera sends.
    /// </summary>
    public static string RemoveAllWhiteSpaces(string text)
    {
        return Regex.Replace(text, @"\s+", string.Empty);
    }

    /// <summary>
    /// The reply with its HTML markup taken out ("&lt;html&gt;&lt;body&gt;version=1.0&lt;br&gt;" gives "version=1.0"),
    /// so a driver's line-anchored regexes read the key=value lines a CGI page wraps in HTML.
    /// </summary>
    public static string RemoveHtmlBody(string text)
    {
        return Regex.Replace(text, "<[^>]*>", string.Empty);
    }

    /// <summary>
    /// The reply with its HTML character references decoded ("&amp;lt;option&amp;gt;" gives "&lt;option&gt;"), as
    /// SurveonCameraClient reads the camera's settings page.
    /// </summary>
    public static string HtmlDecode(string text)
    {
        return System.Net.WebUtility.HtmlDecode(text);
    }
}
