/// <summary>
/// Holds one shared compile-time constant, a default limit of 4.
/// </summary>
internal static class LimitConstants
{
    public const int DefaultLimit = 4;
}
