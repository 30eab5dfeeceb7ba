namespace Alrelin.ZalraRo.Lib
{
  /// <summary>
  /// Режимы работы IntelligentDetector-а.
  /// </summary>
  public enum RequestMode
  {
    /// <summary>
    /// Датчик срабатывает при любом пересечении линии.
    /// </summary>
    LineCrossBoth = 0,

    /// <summary>
    /// Датчик срабатывает при попадании объекта в зону.
    /// </summary>
    Zone,

    /// <summary>
    /// Датчик срабатывает, если детектор не смог найти объект в зоне или нашёл что-либо кроме объекта.
    /// </summary>
    LostObjects,

    /// <summary>
    /// Датчик срабатывает при пересечении линии в первом направлении.
    /// </summary>
    LineCrossDir1,

    /// <summary>
    /// Датчик срабатывает при пересечении линии во втором направлении.
    /// </summary>
    LineCrossDir2,

    /// <summary>
    /// People counting: crossing the line from its first side to its second is an entry.
    /// </summary>
    PeopleCountingFirstDirectionEnter,

    /// <summary>
    /// People counting: crossing the line from its first side to its second is an exit.
    /// </summary>
    PeopleCountingFirstDirectionLeave
  }
}
