namespace MideDor.DevCon.CNB.Basic.Parser
{
    /// <summary>
    /// Для парсеров, разбирающих некоторые потоки, указывает, какой индикатор начала или конца присутствует во входных данных.
    /// </summary>
    public enum IncomingBorder
    {
        /// <summary>
        /// В потоке данных отсутствуют индикаторы.
        /// </summary>
        NoBorders,

        /// <summary>
        /// Присутствует индикатор начала.
        /// </summary>
        First,

        /// <summary>
        /// Присутствует индикатор конца.
        /// </summary>
        Last,

        /// <summary>
        /// Присутствуют оба индикатора.
        /// </summary>
        Both
    }

    /// <summary>
    /// Поведение парсера.
    /// </summary>
    public enum ParserType
    {
        /// <summary>
        /// Обычный парсер, полностью центрирущийся на разборе входящего потока.
        /// </summary>
        Main = 1,

        /// <summary>
        /// Парсер данных вида [00][byte][00][00].
        /// </summary>
        Pattern = 2
    }
}
