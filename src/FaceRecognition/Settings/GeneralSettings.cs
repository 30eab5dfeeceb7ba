/*
 * Holds the plugin's general settings and the FaceSettings pair of channel and general settings,
 * both serializable. GeneralSettings keeps a dedicated-server flag, host, port, user and password,
 * an OSType and a list of WorkTimeZone. The default constructor fills connection defaults and an
 * empty zone list, and the copy constructor takes each value from another instance. OSType and the
 * zone list use OptionalField backing fields, so data without them still loads, and OnDeserialized
 * replaces a missing zone list with an empty one.
 */
namespace FaceRecognition.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;


    /// <summary>
    /// Общие настройки плагина.
    /// </summary>
    [Serializable, GardalorSerializable]
    public class GeneralSettings
    {
        [OptionalField]
        private int _osType;

        [OptionalField]
        private WorkTimeZone[] _workTimeZones;

        /// <summary>
        /// Тип полотна камер.
        /// </summary>
        public OSType OSType
        {
            // Stored as an int, so a missing field deserializes as 0 and is cast to whichever
            // OSType has that value.
            get => (OSType)_osType;
            set => _osType = (int)value;
        }

        public GeneralSettings()
        {
            Password = "masterkey";
            User = "SYSDBA";
            Port = 3050;
            IpAddress = "127.0.0.1";
            OSType = OSType.Windows;
            WorkTimeZones = new List<WorkTimeZone>();
        }

        public GeneralSettings(GeneralSettings generalSettings)
        {
            IsDedicated = generalSettings.IsDedicated;
            Password = generalSettings.Password;
            User = generalSettings.User;
            Port = generalSettings.Port;
            IpAddress = generalSettings.IpAddress;
            OSType = generalSettings.OSType;
            // The copy gets its own array through the WorkTimeZones setter, but the WorkTimeZone
            // objects inside it are shared with the source.
            WorkTimeZones = generalSettings.WorkTimeZones;
        }

        /// <summary>
        /// Флаг - использования выделенного сервера.
        /// </summary>
        public Boolean IsDedicated { get; set; }

        /// <summary>
        /// IP-адрес выделенного сервера Firebird.
        /// </summary>
        public String IpAddress { get; set; }

        /// <summary>
        /// Порт выделенного сервера Firebird.
        /// </summary>
        public Int32 Port { get; set; }

        /// <summary>
        /// Имя пользователя Firebird.
        /// </summary>
        public String User { get; set; }

        /// <summary>
        /// Пароль доступа к Firebird.
        /// </summary>
        public String Password { get; set; }

        public List<WorkTimeZone> WorkTimeZones
        {
            // The getter returns a new List on every call, so calling Add or Remove on the result
            // does not change the settings; assign a whole list back to change them. Null stays
            // null in both directions.
            get => _workTimeZones?.ToList();
            set => _workTimeZones = value?.ToArray();
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext streamingContext)
        {
            if (_workTimeZones == null)
                WorkTimeZones = new List<WorkTimeZone>();
        }
    }

    /// <summary>
    /// Настройки плагина "Распознавание лиц".
    /// </summary>
    [Serializable, GardalorSerializable]
    public class FaceSettings
    {
        public FaceSettings()
        {
            // Starts with fresh channel and general settings, so neither property is null on a new
            // instance.
            ChannelSettings = new ChannelSettings();
            GeneralSettings = new GeneralSettings();
        }

        /// <summary>
        /// Параметры по каналам.
        /// </summary>
        public ChannelSettings ChannelSettings { get; set; }

        /// <summary>
        /// Общие параметры.
        /// </summary>
        public GeneralSettings GeneralSettings { get; set; }
    }
}
