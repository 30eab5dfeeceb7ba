namespace MideDor.DevCon.Bosch.RemoteControlProtocol
{
    /// <summary>
    /// Поддерживаемые команды.
    /// </summary>
    internal enum Bosch_RCP_Commands
    {
        /// <summary>
        /// Указанный входной вывод.
        /// </summary>
        CONF_INPUT_PIN_STATE = 0x1c0,

        /// <summary>
        /// Состояние системы детектирования движения.
        /// </summary>
        CONF_MOTION_ALARM_STATE = 0x1c3,

        /// <summary>
        /// Количество внешних входных выводов.
        /// </summary>
        /// <remarks>Только для чтения.</remarks>
        CONF_NBR_OF_ALARM_IN = 0x1db,

        /// <summary>
        /// Количество внешних выходных выводов.
        /// </summary>
        /// <remarks>Только для чтения.</remarks>
        CONF_NBR_OF_ALARM_OUT = 0x1dc,

        /// <summary>
        /// Состояние выходного вывода реле.
        /// </summary>
        CONF_RELAY_OUTPUT_STATE = 0x1c1,

		/// <summary>
		/// BICOM
		/// </summary>
		CONF_BICOM_COMMAND = 0x9a5
    }

    /// <summary>
    /// Операция, выполняемая над значением свойства.
    /// </summary>
    internal enum Bosch_RCP_Direction
    {
        /// <summary>
        /// Чтение свойства.
        /// </summary>
        READ = 0,

        /// <summary>
        /// Запись свойства.
        /// </summary>
        WRITE = 1
    }

    /// <summary>
    /// Типы контейнеров, хранящих значения свойств.
    /// </summary>
    internal enum Bosch_RCP_PayloadType
    {
        /// <summary>
        /// Container type codes 0 to 7 as used on the wire. The numeric values must stay as given,
        /// because they are sent and read as raw numbers. T_ kinds are fixed-size, P_ kinds are
        /// variable-size by name only, so check the payload length for each before reading.
        /// </summary>
        F_FLAG = 0,
        T_OCTET = 1,
        T_WORD = 2,
        T_INT = 3,
        T_DWORD = 4,
        P_OCTET = 5,
        P_STRING = 6,
        P_UNICODE = 7
    }
}
