using System;
using System.Xml.Serialization;

namespace Gardalor.Monitoring
{
    /// <summary>
    /// Настройки сервера мониторинга.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class MonitoringServerSettings
    {
        private bool isAlarmCpu;
        private bool isAlarmRam;
        private bool isAlarmNtw;
        private bool alarm_is_available = true;
        private int alarm_cpu = 50;
        private int alarm_ram = 50;
        private int alarm_ntw = 80;
        private bool isAlarmOutput;
        private bool isDvrHddAlarm;
        private bool isChannelAlarm;

        #region Свойства (по умолчанию соответствуют конфигурации БД)

        public string ServerUrl = string.Empty;

        public string ServerLogin = string.Empty;
        public string ServerPass = string.Empty;

        /// <summary>
        /// Признак: отслеживать ли превышение процессора
        /// </summary>
        [XmlElement("isAlarmCpu")]
        public bool IsAlarmCpu
        {
            get { return isAlarmCpu; }
            set { isAlarmCpu = value; }
        }

        /// <summary>
        /// Признак: отслеживать ли превышение памяти
        /// </summary>
        [XmlElement("isAlarmRam")]
        public bool IsAlarmRam
        {
            get { return isAlarmRam; }
            set { isAlarmRam = value; }
        }

        /// <summary>
        /// Признак: отслеживать ли превышение сети
        /// </summary>
        [XmlElement("isAlarmNtw")]
        public bool IsAlarmNtw
        {
            get { return isAlarmNtw; }
            set { isAlarmNtw = value; }
        }

        /// <summary>
        /// Признак: отслеживать ли превышения состояния сервера
        /// </summary>
        [XmlElement("alarm_is_available")]
        public bool Alarm_is_available
        {
            get { return alarm_is_available; }
            set { alarm_is_available = value; }
        }

        /// <summary>
        /// Процент нагрузки процессора сервера, после которого - оповещать
        /// </summary>
        [XmlElement("alarm_cpu")]
        public int Alarm_cpu
        {
            get { return alarm_cpu; }
            set { alarm_cpu = value; }
        }

        /// <summary>
        /// Процент ОЗУ сервера, после которого - оповещать.
        /// </summary>
        [XmlElement("alarm_ram")]
        public int Alarm_ram
        {
            get { return alarm_ram; }
            set { alarm_ram = value; }
        }

        /// <summary>
        /// Процент от интерфейса сервера, после которого - оповещать.
        /// </summary>
        [XmlElement("alarm_ntw")]
        public int Alarm_ntw
        {
            get { return alarm_ntw; }
            set { alarm_ntw = value; }
        }

        /// <summary>
        /// Признак: отслеживать ли занятость модулей вывода сигналов
        /// </summary>
        [XmlElement("isAlarmOutput")]
        public bool IsAlarmOutput
        {
            get { return isAlarmOutput; }
            set { isAlarmOutput = value; }
        }

        /// <summary>
        /// Признак: отслеживать ли состояние дисков регистраторов
        /// </summary>
        [XmlElement("isDvrHddAlarm")]
        public bool IsDvrHddAlarm
        {
            get { return isDvrHddAlarm; }
            set { isDvrHddAlarm = value; }
        }

        [XmlElement("isChannelAlarm")]
        public bool IsChannelAlarm
        {
            get { return isChannelAlarm; }
            set { isChannelAlarm = value; }
        }

        #endregion

        /// <summary>
        /// Конструктор.
        /// </summary>
        public MonitoringServerSettings()
        {

        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        public MonitoringServerSettings(string url, string name, string pass)
        {
            ServerUrl = url;
            ServerLogin = name;
            ServerPass = pass;
        }
    }
}
