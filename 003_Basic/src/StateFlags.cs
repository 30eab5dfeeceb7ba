/// <summary>
/// Логический регистр статусов однократного сообщения от камер под новой прошивкой (лимит хранения и склейки)
/// </summary>
public struct StateFlags
{
    /// <summary>
    /// 2)Сообщение - "Часть архива помечена к удалению - нет возможности просмотреть архив за период" 
    /// </summary>
    public bool FlagB;
    /// <summary>
    /// 1)Сообщение - "В записываемом потоке есть разрыв."
    /// </summary>
    public bool FlagA;
    /// <summary>
    /// 3)Сообщение - "Запись была остановлена из-за нехватки места"
    /// </summary>
    public bool FlagC;
    /// <summary>
    /// 4)Сообщение - "Архив за данный период недоступен/не записан"
    /// </summary>
    public bool FlagD;

    /// <summary>
    /// Сброс статуса отправки сообщения о проигрывании кусочка видео со склейками
    /// </summary>
    public void Reset()
    {
        // Clears all four flags so every message can be sent again.
        FlagB = false;
        FlagA = false;
        FlagD = false;
        FlagC = false;
    }
}
