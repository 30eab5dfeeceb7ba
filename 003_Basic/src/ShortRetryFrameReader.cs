/// <summary>
/// Получатель кадров с уменьшенным таймаутом ожидания
/// </summary>
public class ShortRetryFrameReader : StreamFrameReceiver
{
    public ShortRetryFrameReader()
    {
        // The timeout drops from 15000 to 1000 ms, so the retry timer starts at roughly 1500–2000
        // ms.
        requestTimeout = TimeBeforeMainUnlicensed;
    }
}
