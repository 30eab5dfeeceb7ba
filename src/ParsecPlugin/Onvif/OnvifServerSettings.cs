namespace ParsecPlugin.Onvif
{
    /// <summary>
    /// Server address and login used to reach the device service; a fresh instance holds the
    /// defaults below until the saved values are set.
    /// </summary>
    internal class OnvifServerSettings
    {
        private const string DefaultAddress = "127.0.0.1";
        private const int DefaultPort = 8080;
        private const string DefaultUserName = "admin";
        private const string DefaultPassword = "admin";

        private string _address;
        private int _port;
        private string _userName;
        private string _userPassword;

        public OnvifServerSettings()
        {
            _address = DefaultAddress;
            _port = DefaultPort;
            _userName = DefaultUserName;
            _userPassword = DefaultPassword;
        }

        public string Address
        {
            get => _address;
            set => _address = value;
        }

        public int Port
        {
            get => _port;
            set => _port = value;
        }

        public string UserName
        {
            get => _userName;
            set => _userName = value;
        }

        public string UserPassword
        {
            get => _userPassword;
            set => _userPassword = value;
        }

        public string GetDeviceService() => $"http://{Address}:{Port}";
    }
}
