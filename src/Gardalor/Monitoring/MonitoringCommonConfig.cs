using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Gardalor.Monitoring
{
    /// <summary>
    /// Настройки монитора.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class MonitoringCommonConfig
    {
        #region Внутренние поля

        private Guid id;
        private int localTestingInterval = 1;
        private int globalTestingInterval = 5;
        private bool isDecoding;
        private bool snmpTrap = true;
        private string snmpIP = "127.0.0.1";
        private int snmpPort = 165;
        private int snmpInterval = 30;
        private bool mailSending;
        private string mailFrom = string.Empty;
        private List<string> mailTo = new List<string>();
        private string mailBody = string.Empty;
        private string smtpHost = string.Empty;
        private int smtpPort = 25;
        private string smtpUserName = string.Empty;
        private string smtpPassword = string.Empty;
        private int smtpInterval = 30;
        private bool smsSending;
        private MonitoringSmsSettings smsSettings;
        private List<MonitoringServerSettings> serverSettings = new List<MonitoringServerSettings>();
        private int port = 8086;
        private DateTime timeStamp;

        #endregion

        #region Свойства.

        [XmlIgnore]
        public Guid Id
        {
            get { return id; }
        }

        [XmlIgnore]
        public Guid RevId;

        [XmlIgnore]
        public int RevNum;

        /// <summary>
        /// Порт монитора.
        /// </summary>
        [XmlElement("port")]
        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        /// <summary>
        /// Показывать ли видео с серверов.
        /// </summary>
        [XmlElement("isDecoding")]
        public bool IsDecoding
        {
            get { return isDecoding; }
            set { isDecoding = value; }
        }

        /// <summary>
        /// Локальный (на атомарных серверах) интервал тестирования.
        /// </summary>
        [XmlElement("localTestingInterval")]
        public int LocalTestingInterval
        {
            get { return localTestingInterval; }
            set { localTestingInterval = value; }
        }

        /// <summary>
        /// Глобальный (сводный с учетом всех атомарных) интервал тестирования.
        /// </summary>
        [XmlElement("globalTestingInterval")]
        public int GlobalTestingInterval
        {
            get { return globalTestingInterval; }
            set { globalTestingInterval = value; }
        }

        /// <summary>
        /// Признак необходимости посылки SNMP сообщений.
        /// </summary>
        [XmlElement("snmpTrap")]
        public bool SnmpTrap
        {
            get { return snmpTrap; }
            set { snmpTrap = value; }
        }

        /// <summary>
        /// IP-адрес для посылки SNMP-ловушки.
        /// </summary>
        [XmlElement("snmpIP")]
        public string SnmpIP
        {
            get { return snmpIP; }
            set { snmpIP = value; }
        }

        /// <summary>
        /// Порт для посылки SNMP-ловушки.
        /// </summary>
        [XmlElement("snmpPort")]
        public int SnmpPort
        {
            get { return snmpPort; }
            set { snmpPort = value; }
        }

        /// <summary>
        /// Интервал посылки SNMP-ловушки.
        /// </summary>
        [XmlElement("snmpInterval")]
        public int SnmpInterval
        {
            get { return snmpInterval; }
            set { snmpInterval = value; }
        }

        /// <summary>
        /// Признак необходимости посылки сообщения по электронной почте.
        /// </summary>
        [XmlElement("mailSending")]
        public bool MailSending
        {
            get { return mailSending; }
            set { mailSending = value; }
        }

        /// <summary>
        /// Адрес отправителя для сообщения.
        /// </summary>
        [XmlElement("mailFrom")]
        public string MailFrom
        {
            get { return mailFrom; }
            set { mailFrom = value; }
        }

        /// <summary>
        /// Адрес полуателей для сообщения.
        /// </summary>
        [XmlArray("mailTo")]
        public List<string> MailTo
        {
            get { return mailTo; }
            set { mailTo = value; }
        }

        /// <summary>
        /// Тело сообщения для сообщения.
        /// </summary>
        [XmlElement("mailBody")]
        public string MailBody
        {
            get { return mailBody; }
            set { mailBody = value; }
        }

        /// <summary>
        /// Хост SMTP-сервра.
        /// </summary>
        [XmlElement("smtpHost")]
        public string SmtpHost
        {
            get { return smtpHost; }
            set { smtpHost = value; }
        }

        /// <summary>
        /// Порт SMTP-сервра.
        /// </summary>
        [XmlElement("smtpPort")]
        public int SmtpPort
        {
            get { return smtpPort; }
            set { smtpPort = value; }
        }

        /// <summary>
        /// Имя пользователя для доступа к SMTP-серверу.
        /// </summary>
        [XmlElement("smtpUserName")]
        public string SmtpUserName
        {
            get { return smtpUserName; }
            set { smtpUserName = value; }
        }

        /// <summary>
        /// Пароль для доступа к SMTP-серверу.
        /// </summary>
        [XmlElement("smtpPassword")]
        public string SmtpPassword
        {
            get { return smtpPassword; }
            set { smtpPassword = value; }
        }

        /// <summary>
        /// Интервал между посылкой сообщений по эл. почте.
        /// </summary>
        [XmlElement("smtpInterval")]
        public int SmtpInterval
        {
            get { return smtpInterval; }
            set { smtpInterval = value; }
        }

        /// <summary>
        /// Признак необходимости оправки СМС-сообщений
        /// </summary>
        [XmlElement("smsSending")]
        public bool SmsSending
        {
            get { return smsSending; }
            set { smsSending = value; }
        }

        /// <summary>
        /// Настроки отправки сообщений
        /// </summary>
        public MonitoringSmsSettings SmsSettings
        {
            get { return smsSettings; }
            set { smsSettings = value; }
        }

        /// <summary>
        /// Настройки серверов мониторинга.
        /// </summary>
        [XmlArray("servers")]
        public List<MonitoringServerSettings> ServerSettings
        {
            get { return serverSettings; }
            set { serverSettings = value; }
        }

        /// <summary>
        /// Таймстемп конфигурации.
        /// </summary>
        [XmlIgnore]
        public DateTime TimeStamp
        {
            get { return timeStamp; }
            set { timeStamp = value; }
        }

        #endregion

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        public MonitoringCommonConfig()
        {
            id = Guid.NewGuid();
        }

        public bool IsConfigurationNewerThan(MonitoringCommonConfig conf)
        {
            return IsConfigurationNewer(RevId, TimeStamp, conf.RevId, conf.TimeStamp);
        }

        public static bool IsConfigurationNewer(Guid srcRevId, DateTime srcTimeStamp, Guid destRevId, DateTime destTimeStamp)
        {
            if (srcTimeStamp > destTimeStamp || (srcTimeStamp == destTimeStamp && srcRevId.CompareTo(destRevId) > 0))
            {
                return true;
            }

            return false;
        }
    }
}
