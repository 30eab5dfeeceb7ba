using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Gardalor.Util;

namespace Gardalor.MacroscopOrionBridge
{
    /// <summary>
    /// Configuration for Macroscop Bridge
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class Settings
    {
        #region Properties

        /// <summary>
        /// Instance of Settings class
        /// </summary>
        public static Settings Instance;

        /// <summary>
        /// URL of target server
        /// </summary>
        private string serverUrl;

        /// <summary>
        /// IP address of target server
        /// </summary>
        private string serverIP;

        /// <summary>
        /// Port of target server
        /// </summary>
        private string serverPort;

        /// <summary>
        /// User name for target server access
        /// </summary>
        private string userName;

        /// <summary>
        /// User password for target server access
        /// </summary>
        private string userPassword;
        /// <summary>
        /// User passwordHash for target server access
        /// </summary>
        private string userPasswordHash;

        /// <summary>
        /// Orion server url
        /// </summary>
        private string orionServerUrl;

        /// <summary>
        /// Connect to orion server in local mode.
        /// </summary>
        private bool orionConnectLocal;

        /// <summary>
        /// user Orion Id list. contains camera number in orion system (same order as MacroscopIds).
        /// </summary>
        private List<int> orionIds = new List<int>();

        /// <summary>
        /// user Macroscop Id list. contains camera number in macroscop system.
        /// </summary>
        private List<Guid> macroscopIds = new List<Guid>();

        /// <summary>
        /// Camera settings by channel id
        /// </summary>
        private Dictionary<Guid, OrionCameraSettings> camerasSettings = new Dictionary<Guid, OrionCameraSettings>();

        /// <summary>
        /// Monitors locations stored in this class.
        /// </summary>
        private MonitorsLocationSettings monitorsLocSetting;

        /// <summary>
        /// Monitors will be shown: separately, in own window or with all new monitors
        /// </summary>
        private MonitorsShowType monitorsShowType = MonitorsShowType.InOwnWindow;

        /// <summary>
        /// Show popup when image not arrived
        /// </summary>
        private bool showPopupMessages;

        /// <summary>
        /// Config file name
        /// </summary>
        const string configName = "MacroscopOrionBridge.conf";

        #endregion

        /// <summary>
        /// Create settings with default data
        /// </summary>
        public Settings()
        {
            serverIP = "127.0.0.1";
            try
            {
                orionServerUrl = Dns.GetHostName();
            }
            catch (Exception)
            {
                orionServerUrl = "localhost";
            }
            serverPort = "8080";
            userName = "root";
            userPassword = string.Empty;
            userPasswordHash = string.Empty;
            serverUrl = "http://" + serverIP + ":" + serverPort;
            showPopupMessages = true;
            orionConnectLocal = true;
        }

        #region Public members

        /// <summary>
        /// IP address of target server
        /// </summary>
        public string ServerIP
        {
            get { return serverIP; }
            set
            {
                serverIP = value;
                serverUrl = "http://" + value + ":" + serverPort;
            }
        }

        /// <summary>
        /// Port of target server
        /// </summary>
        public string ServerPort
        {
            get { return serverPort; }
            set
            {
                serverPort = value;
                serverUrl = "http://" + serverIP + ":" + value;
            }
        }

        /// <summary>
        /// User name for target server access
        /// </summary>
        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        /// <summary>
        /// User password for target server access
        /// </summary>
        public string UserPassword
        {
            get { return userPassword; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    userPasswordHash = string.Empty;
                }
                else
                {
                    userPasswordHash = MD5Helper.MD5Hash(value);
                }
                userPassword = value;
            }
        }

        /// <summary>
        /// User password hash for target server access
        /// </summary>
        public string UserPasswordHash
        {
            get { return userPasswordHash; }
            set { userPasswordHash = value; }
        }

        /// <summary>
        /// URL of target server
        /// </summary>
        public string ServerUrl
        {
            get { return serverUrl; }
            set { serverUrl = value; }
        }

        /// <summary>
        /// Orion server url
        /// </summary>
        public string OrionServerUrl
        {
            get { return orionServerUrl; }
            set { orionServerUrl = value; }
        }

        /// <summary>
        /// Connect to orion server in local mode.
        /// </summary>
        public bool OrionConnectLocal
        {
            get { return orionConnectLocal; }
            set { orionConnectLocal = value; }
        }

        /// <summary>
        /// user Orion Id list. contains camera number in orion system (same order as MacroscopIds).
        /// </summary>
        public List<int> OrionIds
        {
            get { return orionIds; }
            set { orionIds = value; }
        }

        /// <summary>
        /// user Macroscop Id list. contains camera number in macroscop system.
        /// </summary>
        public List<Guid> MacroscopIds
        {
            get { return macroscopIds; }
            set { macroscopIds = value; }
        }

        /// <summary>
        /// Get camera settings for camera with specified channel id. Creates them in not found.
        /// </summary>
        public OrionCameraSettings GetCameraSettings(Guid channelId)
        {
            OrionCameraSettings cameraSettings;
            if (!camerasSettings.TryGetValue(channelId, out cameraSettings))
            {
                cameraSettings = new OrionCameraSettings();
                camerasSettings.Add(channelId, cameraSettings);
            }
            return cameraSettings;
        }

        public MonitorsLocationSettings MonitorsLocationSetting
        {
            get { return this.monitorsLocSetting; }
            set { this.monitorsLocSetting = value; }
        }

        public MonitorsShowType MonitorsShowType
        {
            get { return monitorsShowType; }
            set { this.monitorsShowType = value; }
        }

        /// <summary>
        /// Show popup when image not arrived
        /// </summary>
        public bool ShowPopupMessages
        {
            get { return showPopupMessages; }
            set { this.showPopupMessages = value; }
        }

        [OptionalField]
        private string _ipAddress;

        public string IpAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }

        [OptionalField]
        private int _recordTimeIntervalMs;

        public int RecordTimeIntervalMs
        {
            get { return _recordTimeIntervalMs; }
            set { _recordTimeIntervalMs = value; }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Save current settings
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                BinaryFormatter bf = new BinaryFormatter();

                using (MemoryStream ms = new MemoryStream())
                {
                    bf.Serialize(ms, this);
                    FileHelper.WriteAllBytes(Path.Combine(AppFolders.GetConfigFolder(), configName),
                        ms.ToArray());
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Empty);
            }
        }

        /// <summary>
        /// Load settings from file.
        /// </summary>
        /// <returns>returns null if no file</returns>
        public static Settings LoadSettings()
        {
            try
            {
                // The binder lets through only the serializable-marked types (the settings and a camera's settings)
                // and the plain system types they hold.
                BinaryFormatter bf = new BinaryFormatter { Binder = new SafeSerializationBinder(null) };

                byte[] temp = FileHelper.ReadAllBytes(Path.Combine(AppFolders.GetConfigFolder(), configName));
                if (temp != null)
                {
                    using (var ms = new MemoryStream(temp))
                    {
                        return (Settings)bf.Deserialize(ms);
                    }
                }
            }
            catch (FileNotFoundException)
            {
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Empty);
            }
            return null;
        }
        #endregion
    }
}
