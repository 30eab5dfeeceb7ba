/// <summary>
/// Fixed counts of minutes per hour and of hours per day.
/// </summary>
static class TimeConstants
{
    public const int MinutesPerHour = 60;

    public const int HoursPerDay = 24;
}
