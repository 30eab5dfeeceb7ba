namespace AutoVPRSPlugin
{
    /// <summary>
    /// Перечисление технологии распознавания.
    /// </summary>
    public enum PlateAnalyseMethod
    {
        /// <summary>
        /// Стандартная технология распознавания.
        /// </summary>
        Default,

        /// <summary>
        /// Распознавание при помощи нейронной сети.
        /// </summary>
        Dnn
    }
}
