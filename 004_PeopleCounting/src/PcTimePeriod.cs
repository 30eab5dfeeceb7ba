/// <summary>The people counting report's time steps, in the order of its settings view's grouping list (TimeModeIndex).</summary>
public enum PcTimePeriod
{
    Min,
    Hour,
    Day,
    Week,
    Month
}
