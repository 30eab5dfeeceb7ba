/*
 * Finds and lists recorded video on a camera's SD card. It reads the recording mode from the
 * camera's setup page to pick a folder name, and probes drive letters over FTP. Directory and file
 * listings are cached per host and path. GetMostApproximateFile then picks the entry at or just
 * before a target minute.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

using Gardalor.Config;

using Basic.Exceptions;

using MideDor.DevCon.Panasonic.Models.SD;

internal class SdCardFolders {
  /// <summary>
  /// 20 * 60 * 1000 is twenty minutes in milliseconds. File listings on the next line use half
  /// that.
  /// </summary>
  static readonly ResultsCache<string, IEnumerable<Tuple<string, DateTime>>> _DirectoryContentCache = new ResultsCache<string, IEnumerable<Tuple<string, DateTime>>>(20 * 60 * 1000);
  static readonly ResultsCache<string, IEnumerable<Tuple<string, DateTime>>> _VideoFilesCache = new ResultsCache<string, IEnumerable<Tuple<string, DateTime>>>(10 * 60 * 1000);

  public static string GetVideoFolderName(NetworkCredential credentials, string address, VideoStreamFormats format) {
    var zFormat = string.Format("http://{0}/admin/setup_sdcard.html", address);
    var res = HttpDeviceHelper.GetTextWithOptions(credentials, zFormat, false, true, null, "\r\n", false, 15000);

    // Mjpeg folders carry an "M_" prefix. An unreadable page falls back to the local folder rather
    // than failing.
    var localStr = format == VideoStreamFormats.Mjpeg ? "M_LOCAL" : "LOCAL";
    if (string.IsNullOrEmpty(res)) {
      return localStr;
    }

    // If the script variable is absent, the group value is empty and the method returns the local
    // folder.
    var matchModeScript = Regex.Match(res, "var gsSdMode = \"(?<mode>\\w{1,})\";");
    var mode = matchModeScript.Groups["mode"].Value;

    if (string.IsNullOrEmpty(mode)) {
      return localStr;
    }

    // "local" is tested before "alm", so a mode containing both yields the local folder. Any other
    // mode throws below.
    if (mode.Contains("local")) {
      return localStr;
    }

    if (mode.Contains("alm")) {
      return format != VideoStreamFormats.Mjpeg ? "ALARM" : "M_ALARM";
    }

    throw new ParsingException("Неизвестный режим записи на SD-карту");
  }

  /// <summary>
  /// Expects entries in ascending time order. An empty sequence reaches files.Last() and throws.
  /// </summary>
  public static Tuple<string, DateTime> GetMostApproximateFile(IEnumerable<Tuple<string, DateTime>> files, DateTime targetDate) {
    if (files.Count() == 1) {
      return files.First();
    }
    var target = targetDate.ToLocalTime();
    // Drops seconds and milliseconds, so 10:15:42.300 becomes 10:15:00.
    var approximate = target.AddMilliseconds(-targetDate.Millisecond).AddSeconds(-targetDate.Second);

    var equalFile = files.FirstOrDefault(x => Math.Abs((approximate - x.Item2).TotalMilliseconds) < 1);
    if (equalFile != null) {
      return equalFile;
    }

    Tuple<string, DateTime> result = null;
    // Returns the last file not later than the target. With files at 10:00, 10:10 and 10:20, a
    // target of 10:15 gives 10:10, and a target of 9:50 gives 10:00.
    foreach (var file in files) {
      if (approximate < file.Item2) {
        if (result == null) {
          return file;
        }

        return result;
      }

      result = file;
    }

    return files.Last();
  }

  public static IEnumerable<Tuple<string, DateTime>> GetDirectoryEntries(FtpStorageClient ep, string path) {
    // The factory reports through hasEntries whether anything was found. Names containing "LOG"
    // are excluded.
    var result = _DirectoryContentCache.Get(ep.Host + path, (out bool hasEntries) => {
      var entries = ep.ListEntries(path, DirectoryContentType.Directory).Where(x => !x.Item1.Contains("LOG"));
      hasEntries = entries.Any();
      return entries;
    });

    return result;
  }

  public static string FindSdCardDrive(FtpStorageClient ep, string sourcePath) {
    // Tries A through Y; 'Z' itself is not probed. If no drive lists sourcePath, "B" is returned.
    for (var c = 'A'; c < 'Z'; c++) {
      var letter = c;
      var any = ep.ListFileNames(letter + ":").Any(x => x.Contains(sourcePath));
      if (!any) {
        continue;
      }

      return c.ToString(CultureInfo.InvariantCulture);
    }

    return "B";
  }

  public static IEnumerable<Tuple<string, DateTime>> GetFileEntries(FtpStorageClient ep, string path, string folderName, bool useExtendedFiles = false) {
    // "|" separates the path from the folder name in the cache key.
    var result = _VideoFilesCache.Get(ep.Host + path + "|" + folderName, (out bool hasFiles) => {
      var files = ep.ListEntries(path, DirectoryContentType.File).Where(x => x.Item1.IndexOf(folderName, StringComparison.InvariantCultureIgnoreCase) != -1);
      var labeler = DateTime.Now.AddMinutes(-2);

      var sortedResult = new List<Tuple<string, DateTime>>();
      // Files stamped within the last two minutes are left out. Groups keep their first-seen
      // order, and names are sorted only within one timestamp.
      foreach (var dir in files.Where(x => x.Item2 < labeler).GroupBy(x => x.Item2)) {
        sortedResult.AddRange(dir.OrderBy(x => x.Item1));
      }

      hasFiles = sortedResult.Count != 0;
      return sortedResult;
    });

    return result;
  }
}
