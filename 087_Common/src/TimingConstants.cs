/// <summary>
/// Holds the millisecond count of one minute, 60 × 1000.
/// </summary>
public static class ShelfTimingConstants
{
    public const int MillisecondsPerMinute = 60000;
}
