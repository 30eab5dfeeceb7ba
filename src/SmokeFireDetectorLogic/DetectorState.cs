namespace SmokeFireDetectorLogic
{
    /// <summary> Обнаруженное состояние сцены. </summary>
    public enum DetectorState
    {
        /// <summary> Возгорание/дымообразование не найдены. </summary>
        Nothing = 0,
        /// <summary> Найдено дымообразование. </summary>
        Warning = 1,
        /// <summary> Найдено возгорание. </summary>
        Alarm = 2
    }
}
