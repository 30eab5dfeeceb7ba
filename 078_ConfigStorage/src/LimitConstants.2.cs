/// <summary>
/// Holds a shared limit on attempts, set to four.
/// </summary>
internal static class LimitConstants
{
  public const int MaxAttempts = 4;
}
