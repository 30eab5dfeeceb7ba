using System;
using System.IO.Ports;

namespace Gardalor.Monitoring
{
    /// <summary>
    /// Настройки отправки СМС сообщений.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class MonitoringSmsSettings
    {
        /// <summary>
        /// Номер телефона, номер получателя определённого получателя.
        /// </summary>
        public string phoneNumber = string.Empty;

        /// <summary>
        /// Имя порта
        /// </summary>
        public string portName;

        /// <summary>
        /// Скорость соединения
        /// </summary>
        public int baudRate;
        
        /// <summary>
        /// Контроль чётности
        /// </summary>
        public Parity parity;
        
        /// <summary>
        /// Бит данных
        /// </summary>
        public int dataBits;
        
        /// <summary>
        /// Стоповые биты
        /// </summary>
        public StopBits stopBits;

        /// <summary>
        /// Интервал между, последней отправленной и следующей.
        /// </summary>
        public int interval = 3600;

    }
}
