/*
 * Parses dates from SD card folder names in yyyyMMdd form and from MP4 file names ending in
 * yyyyMMdd_HHmmss.mp4, using the invariant culture.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

internal class FileDateParser
{
  private static readonly Regex FileNameRegex = new Regex(".*(?<datetime>\\d{8}_\\d{6})\\.mp4");

  public static bool TryParseFolderDate(string b, out DateTime c)
  {
    int num = DateTime.TryParseExact(b, "yyyyMMdd", (IFormatProvider) CultureInfo.InvariantCulture, DateTimeStyles.None, out c) ? 1 : 0;
    if (num != 0)
      return num != 0;
    Logger.LogError(string.Format("Wrong format of sd card date folder: {0}.", (object) b));
    return num != 0;
  }

  /// <summary>
  /// Success depends only on the regex match; with no match, c stays DateTime.MinValue.
  /// </summary>
  public static bool TryParseFileDate(string b, out DateTime c)
  {
    c = DateTime.MinValue;
    Match match = FileDateParser.FileNameRegex.Match(b);
    if (!match.Success)
      return false;
    string str = match.Groups["datetime"].Value;
    c = DateTime.ParseExact(str, "yyyyMMdd_HHmmss", (IFormatProvider) CultureInfo.InvariantCulture);
    return true;
  }

  /// <summary>
  /// Ignores its input and always returns true with the current local time.
  /// </summary>
  public static bool TryGetCurrentDate(string b, out DateTime c)
  {
    c = DateTime.Now;
    return true;
  }
}
