/*
 * Holds the bridge's user settings as one process-wide Instance: server address and port, user
 * name, password hash, per-channel window geometry, camera indexes and the start-scheduled flag.
 * LoadSettings must run first. It records the file path under the client config root and fills
 * Instance from a binary-serialized file, falling back to defaults when nothing is read or reading
 * fails. SaveSettings writes the whole object back to that path. The plain password is not
 * serialized, so after a load only the hash is available.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Gardalor;
using Gardalor.Util;
using Gardalor.GUI;
using Gate.Common;
using GUISDK.Helpers;

namespace Gate.VideoBridge.Common
{
	[Serializable, GardalorSerializable]
    public class GateVideoBridgeSettings
    {
		public static GateVideoBridgeSettings Instance;

        /// <summary>
        /// Static, so it is not part of the serialized data. LoadSettings sets it and SaveSettings
        /// uses it.
        /// </summary>
        private static string _configFilePath;
	    private string _serverIp;
        private int _serverPort;
        private string _userName;
        /// <summary>
        /// Excluded from serialization, so it is null after a load, and UserPassword then returns
        /// an empty string.
        /// </summary>
        [NonSerialized]
        private string _userPassword;
        private string _userPasswordHash;

        private Dictionary<Guid, WindowGeometry> _channelWindowGeometries;
        private WindowGeometry _archiveWindowGeometry;

        private Dictionary<Guid, int> _cameraIndexes;

        private bool _isApplicationStartScheduled;

        /// <summary>
        /// Private, so instances come only from LoadSettings, either deserialized or with these
        /// defaults.
        /// </summary>
        private GateVideoBridgeSettings()
        {
            _serverIp = "127.0.0.1";
            _serverPort = 8080;
            _userName = "root";
            _userPassword = string.Empty;
            _userPasswordHash = string.Empty;
            _channelWindowGeometries = new Dictionary<Guid, WindowGeometry>();
            _cameraIndexes = new Dictionary<Guid, int>();
        }

		public string ServerIp
        {
		    get { return _serverIp; }
		    set { _serverIp = value; }
        }

        public int ServerPort
        {
            get { return _serverPort; }
            set { _serverPort = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public string UserPassword
        {
            get { return _userPassword ?? string.Empty; }
            // Updates the hash together with the plain value, so UserPasswordHash, which
            // ServerBridge sends as credentials, follows the password entered.
            set
            {
                _userPasswordHash = MD5Helper.MD5HashWithCheckEmpty(value);
                _userPassword = value;
            }
        }

        public string UserPasswordHash
        {
            get { return _userPasswordHash; }
            set { _userPasswordHash = value; }
        }

        public WindowGeometry ArchiveWindowGeometry
        {
			get { return _archiveWindowGeometry; }
			set { _archiveWindowGeometry = value; }
        }

        public Dictionary<Guid, int> CameraIndexes
        {
            get { return _cameraIndexes; }
            set { _cameraIndexes = value; }
        }

        public bool IsApplicationStartScheduled
        {
            get { return _isApplicationStartScheduled; }
            set { _isApplicationStartScheduled = value; }
        }

        public bool TryGetWindowGeometry(Guid channelId, out WindowGeometry windowGeometry)
		{
			return _channelWindowGeometries.TryGetValue(channelId, out windowGeometry);
        }

		/// <summary>
		/// Adds or replaces the geometry for the channel, so repeated calls keep one entry per
		/// channel.
		/// </summary>
		public void SetWindowGeometry(Guid channelId, WindowGeometry windowGeometry)
		{
			if (_channelWindowGeometries.ContainsKey(channelId))
			{
				_channelWindowGeometries[channelId] = windowGeometry;
			}
			else
			{
				_channelWindowGeometries.Add(channelId, windowGeometry);
			}
        }

        /// <summary>
        /// Any failure is logged and swallowed, so callers such as the settings window's closing
        /// handler carry on.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = 
                    new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    formatter.Serialize(memoryStream, this);
				    FileHelper.WriteAllBytes(_configFilePath, memoryStream.ToArray());
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, string.Empty);
            }
        }

        public static void LoadSettings(IClientConfigRootPathProvider clientConfigRootPathProvider)
        {
            try
            {
				_configFilePath = Path.Combine(clientConfigRootPathProvider.ConfigPaths, "GateVideoBridge.settings");

				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                // A null result is treated like a missing file and leads to the defaults below.
                byte[] config = FileHelper.ReadAllBytes(_configFilePath);
                if (config != null)
                {
					using (MemoryStream memoryStream = new MemoryStream(config))
					{
						Instance = (GateVideoBridgeSettings)formatter.Deserialize(memoryStream);
						return;
					}
                }
            }
            catch (FileNotFoundException)
            {
            }
            catch (Exception ex)
            {
                Log.Error(ex, string.Empty);
            }

			// Reached after a missing file, a null read or any logged failure. If the path was
			// computed, a later SaveSettings still writes to it.
			Instance = new GateVideoBridgeSettings();
		}
    }
}
