namespace Analysis.Bricks
{
    #region State Enumerations

    /// <summary>
    /// Перечисление состояний объекта
    /// </summary>
    public enum ObjectState
    {
        /// <summary>
        /// Фоновый
        /// </summary>
        Background = 1,

        /// <summary>
        /// Объект переднего плана
        /// </summary>
        Foreground = 2,

        /// <summary>
        /// Неподвижный
        /// </summary>
        Static = 4,

        /// <summary>
        /// В движении
        /// </summary>
        Moving = 8
    }

    #endregion
}
