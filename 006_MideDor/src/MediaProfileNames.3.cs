/// <summary>
/// Медиапотоки
/// </summary>
public static class MediaProfileNames
{
    /// <summary>
    /// Идентификатор основного медиапотока
    /// </summary>
    public const string MediaProfileName = "mcMediaProfile";

    /// <summary>
    /// Идентификатор альтернативного медиапотока
    /// </summary>
    public const string AltMediaProfileName = "mcAltMediaProfile";

}
