using System;

/// <summary>
/// Методы для проверки истечения таймаута по Environment.TickCount
/// </summary>
public static class TickTimeout
{
  /// <summary>
  /// Возвращает признак того, что с момента startTickCount прошло больше timeout мс
  /// (или счётчик тиков переполнился)
  /// </summary>
  /// <param name="startTickCount">Момент начала отсчёта</param>
  /// <param name="timeout">Таймаут в мс</param>
  public static bool IsTimedOut(int startTickCount, double timeout)
  {
    // TickCount is an int that wraps about every 24.9 days, and the subtraction wraps with it.
    var elapsed = Environment.TickCount - startTickCount;
    // A negative elapsed value, meaning a wrap, is treated as expired rather than waiting almost a
    // month.
    return elapsed > timeout || elapsed < 0;
  }

  /// <summary>
  /// Проверяет истечение таймаута и, если он истёк, начинает отсчёт заново
  /// </summary>
  /// <param name="startTickCount">Момент начала отсчёта; если не задан, отсчёт начинается сейчас</param>
  /// <param name="timeout">Таймаут в мс</param>
  /// <param name="firstResult">Результат, возвращаемый при первом вызове</param>
  public static bool ExpireAndRestart(ref int? startTickCount, double timeout, bool firstResult = false)
  {
    var now = Environment.TickCount;
    // On the first call the timer is only started, and firstResult is returned.
    if (!startTickCount.HasValue)
    {
      startTickCount = now;
      return firstResult;
    }

    var elapsed = now - startTickCount.Value;
    // For example, with a timeout of 1000 and a start 1200 ms ago, this returns true and restarts
    // from now.
    var isExpired = elapsed > timeout || elapsed < 0;
    if (isExpired)
    {
      startTickCount = now;
    }
    return isExpired;
  }
}
