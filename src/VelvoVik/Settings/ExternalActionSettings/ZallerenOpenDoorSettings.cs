using System;
using Gardalor.Action_;
using Gardalor.GUI.Action_;
using Gardalor.RealTimeFrameProviding;
using CommonTools;
using VelvoVik.Settings.ExternalActionSettings;

namespace VelvoVik.Settings.ExternalActionSettings {
    /// <summary>
    /// Holds the connection and door settings for the open door action; every field starts from a
    /// constant default, so a new instance is already complete.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    /// <summary>
    /// A settings for notification with an open door action
    /// </summary>
    public class ZallerenOpenDoorSettings
    {
        ///<summary>
        /// Default Zalleren Rest Server Path
        ///</summary>
        const string DefaultHostName = "192.168.56.1"; 
        ///<summary>
        /// Default Zalleren Rest Server Port
        ///</summary>
        const int DefaultRestServerPort = 8080; 
        ///<summary>
        /// Default Zalleren Rest User Name
        ///</summary>
        const string DefaultUserName = "Admin"; 
        ///<summary>
        /// Default Zalleren Rest User Password
        ///</summary>
        const string DefaultPassword = "Admin"; 
        ///<summary>
        /// Default Zalleren Rest Api Client Id
        ///</summary>
        const string DefaultClientId = ""; 
        ///<summary>
        /// Default Zalleren Rest Api Door Name
        ///</summary>
        const string DefaultDoorName = "zallerenDoor"; 
        private string _serverPath = DefaultHostName;
        /// <summary>
        /// The Velvovik Rest Server Path
        /// </summary>
        public string ServerPath
        {
            get { return _serverPath; }
            set { _serverPath = value; } 
        }
        /// <summary>
        /// The port is put into the URL as given and is not range checked here.
        /// </summary>
        private int _restServerPort = DefaultRestServerPort;
        /// <summary>
        /// The Velvovik Rest Server Port
        /// </summary>
        public int RestServerPort
        {
            get { return _restServerPort; }
            set { _restServerPort = value; }
        }
        private string _userName = DefaultUserName;
        /// <summary>
        /// The Velvovik Rest Server User Name
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        /// <summary>
        /// The client ID defaults to an empty string and is passed on as it stands, with no check
        /// before sign-in.
        /// </summary>
        private string _clientId = DefaultClientId;

        /// <summary>
        /// The Velvovik Rest Server Client ID
        /// </summary>
        public string ClientId
        {
            get { return _clientId; }
            set { _clientId = value; }
        }
        private string _password = DefaultPassword;
        /// <summary>
        /// The Velvovik Rest Server User Password
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        /// <summary>
        /// The door is matched by substring, so a short name here can match more than one door, and
        /// the first match is used.
        /// </summary>
        private string _doorName = DefaultDoorName;

        /// <summary>
        /// The Velvovik Door Name
        /// </summary>
        public string DoorName
        {
            get { return _doorName; }
            set { _doorName = value; }
        }

    }
}
