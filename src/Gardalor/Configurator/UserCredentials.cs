namespace Gardalor.Configurator
{
    /// <summary>
    /// A login to a server: the server's address and port and the user's credentials (the name, the password's hash,
    /// the kind of user), as the client is started with them (ExternalClientLauncher) and the server checks them.
    /// </summary>
    public class UserCredentials
    {
        public UserCredentials(string serverIp, int serverPort, string username, string passHash, UserType userType)
        {
            ServerInfo = serverIp;
            ServerPort = serverPort;
            ClientCredentials = new AuthInfo { UserName = username, Password = passHash, UserType = userType };
        }

        /// <summary>The server's address.</summary>
        public string ServerInfo { get; private set; }

        public int ServerPort { get; private set; }

        public AuthInfo ClientCredentials { get; private set; }

        public string Username
        {
            get { return ClientCredentials.UserName; }
        }

        public string PassHash
        {
            get { return ClientCredentials.Password; }
        }
    }
}
