/// <summary>
/// Проверка таймаута на основе TickTimeout
/// </summary>
internal class TickTimeoutChecker : ITimeoutChecker
{
  /// <summary>
  /// Возвращает признак истечения таймаута
  /// </summary>
  public bool IsTimedOut(int startTickCount, double timeout)
  {
    // This wrapper lets callers depend on ITimeoutChecker instead of the static method.
    return TickTimeout.IsTimedOut(startTickCount, timeout);
  }
}
