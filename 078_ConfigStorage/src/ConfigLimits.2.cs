/// <summary>
/// Holds one shared integer limit, MaxCount, fixed at four.
/// </summary>
internal static class ConfigLimits
{
    public const int MaxCount = 4;
}
