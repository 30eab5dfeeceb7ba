using System;

/// <summary>
/// Класс для представления пересечения интервалов времени
/// </summary>
public class TimeRangeIntersection
{
  /// <summary>
  /// Начало отсчёта времени
  /// </summary>
  public DateTime StartTime { get; set; }
  /// <summary>
  /// Конец отсчёта времени
  /// </summary>
  public DateTime EndTime { get; set; }
}

/// <summary>
/// Проверяет пересекаются ли указанные границы времени
/// </summary>
public class TimeRangeIntersector
{
  /// <summary>
  /// Проверяет заданный интервал времени, пересекается ли он с другим интервалом
  /// </summary>
  /// <param name="timeToCheckFrom"></param>
  /// <param name="timeToCheckTo"></param>
  /// <param name="borderFrom"></param>
  /// <param name="borderTo"></param>
  /// <param name="workingTimeInput"></param>
  public static bool TryIntersect(DateTime timeToCheckFrom, DateTime timeToCheckTo
    , DateTime borderFrom, DateTime borderTo, out TimeRangeIntersection workingTimeInput)
  {
    // The out value is always non-null, even when false is returned.
    workingTimeInput = new TimeRangeIntersection();
    // Rejected only when both ends lie strictly before or strictly after the border. Touching
    // endpoints count as overlapping. The check assumes from <= to.
    if (timeToCheckFrom < borderFrom && timeToCheckTo < borderFrom 
      || timeToCheckFrom > borderTo && timeToCheckTo > borderTo)
    {
      return false;
    }

    // Clips the checked range to the border. For 08:00-12:00 against 09:00-17:00 the result is
    // 09:00-12:00.
    workingTimeInput.StartTime = timeToCheckFrom < borderFrom ? borderFrom : timeToCheckFrom;
    workingTimeInput.EndTime = timeToCheckTo > borderTo ? borderTo : timeToCheckTo;
    return true;
  } //EndMethod
} //EndClass
