using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Логгер, пишущий информацию о компиляции, сгенерированную при компиляции.
/// <para>Формат:</para>
/// <para>repName: Cameras; From: release/3.5; Hash: 8a136ebca67fe0faab779fb06cd1a125e855ea3d;</para>
/// </summary>
internal sealed class VersionReporter
{
  // Вывод нескольких репозиториев, поэтому не используем слово build(Компиляции)
  /// <summary>
  /// Информация о компиляции, которая была сгенерирована при компиляции сервера
  /// </summary>
  private const string buildInfo = "repName: Cameras; From: release/3.5; Hash: 8a136ebca67fe0faab779fb06cd1a125e855ea3d;";
  /// <summary>
  /// Logged when the build string yields no matches, so the log always holds a version line.
  /// </summary>
  private const string _undefinedInfo = "undefined:undefined:undefined";

  /// <summary>
  /// Записать в лог информацию о последнем коммите
  /// </summary>
  public static void ReportVersion()
  {
    try
    {
      var repsCommitInfo = parseRepositoriesCommitInfoFromBuildInfo(buildInfo);
      
      var sb = new StringBuilder();
      foreach (var repInfo in repsCommitInfo)
      {
        sb.AppendLine(repInfo.ToString());
      }

      // Strips the trailing newline from the last AppendLine so the log entry does not end with an
      // empty line.
      var reportingString = sb.ToString().TrimEnd('\r', '\n');

      LogFacade.LogInformation(string.IsNullOrEmpty(reportingString) ? _undefinedInfo : reportingString);
    }
    catch (Exception ex)
    {
      LogFacade.LogExceptionMessage(ex, "8A6B8E15F1D24FD6937CE876646711EC");
    }
  }

  /// <summary>
  /// Парсинг информации из BuildInfo
  /// </summary>
  /// <param name="buildInfo">Строка BuildInfo</param>
  /// <returns>Информация о коммит</returns>
  private static IEnumerable<RepositoryInfo> parseRepositoriesCommitInfoFromBuildInfo(string buildInfo)
  {
    // Each "repName: X; From: Y; Hash: Z;" group becomes one entry. The repository name must be
    // word characters only, and the branch and hash must have no spaces. A malformed group is
    // skipped without any error.
    var mcHashes = Regex.Matches(buildInfo, @"repName: (?<repName>\w+); From: (?<branchName>\S+); Hash: (?<lastCommitHash>\S+);", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
    var result = new List<RepositoryInfo>();

    foreach (Match match in mcHashes)
    {
      var repName = match.Groups["repName"].Value;
      var branchName = match.Groups["branchName"].Value;
      var hash = match.Groups["lastCommitHash"].Value;
      var item = new RepositoryInfo(repName, branchName, hash);
      result.Add(item);
    }

    return result;
  }
}
