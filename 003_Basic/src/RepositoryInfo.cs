using System;

/// <summary>
/// Поясняющая информация о версии компиляции
/// </summary>
public class RepositoryInfo
{
  private readonly string _repName;
  private readonly string _branchName;
  private readonly string _lastCommitHash;

  /// <summary>
  /// Конструктор
  /// </summary>
  /// <param name="repName">Имя репозитория</param>
  /// <param name="branchName">Имя ветки</param>
  /// <param name="lastCommitHash">Hash</param>
  public RepositoryInfo(string repName, string branchName, string lastCommitHash)
  {
    _repName = repName;
    _branchName = branchName;
    _lastCommitHash = lastCommitHash;
  }

  /// <summary>
  /// Имя репозитория
  /// </summary>
  public string RepName
  {
    get { return _repName; }
  }

  /// <summary>
  /// Имя ветки
  /// </summary>
  public string BranchName
  {
    get { return _branchName; }
  }

  /// <summary>
  /// Hash
  /// </summary>
  public string LastCommitHash
  {
    get { return _lastCommitHash; }
  }

  /// <inheritdoc cref="Object.ToString()"/>
  public override string ToString()
  {
    // Produces "repo:branch:hash", the same shape as the undefined placeholder used by the version
    // reporter.
    return $"{_repName}:{_branchName}:{_lastCommitHash}";
  }
}
