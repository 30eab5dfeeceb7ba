/// <summary>
/// Набор констант для камер, имеющих поддержку Onvif
/// </summary>
/// <conditionalcompilation>IP_CAMERA</conditionalcompilation>
public class TimeoutDefaults
{
    /// <summary>
    /// Интервал разморозки видеопотока 15с
    /// </summary>
    public const int DefaultTimeoutMs = 15000;
}
