/// <summary>
/// Структура, представляющая результат выглядывания подключения от камеры.
/// </summary>
public struct RTSPPeekStatus
{
    /// <summary>
    /// Можно ли что-то читать с сетевого потока.
    /// </summary>
    public bool CanRead;
    /// <summary>
    /// Закрыто ли соединение.
    /// </summary>
    public bool AudioReady;

    /// <summary>
    /// Сбросить признаки выглядывания на подключении от камеры
    /// </summary>
    public void Reset()
    {
        // This is a struct, so Reset only changes the copy it is called on.
        CanRead = false;
        AudioReady = false;
    }
}
