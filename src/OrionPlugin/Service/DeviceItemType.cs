namespace OrionPlugin.Service
{
    /// <summary>
    /// Тип элемента - устройство Орион.
    /// </summary>
    internal enum DeviceItemType
    {
        /// <summary>
        /// Считыватель.
        /// </summary>
        Reader = 0,

        /// <summary>
        /// Шлейф.
        /// </summary>
        Loop = 1,

        /// <summary>
        /// Реле.
        /// </summary>
        Relay = 2
    }
}
