namespace Gardalor.ClientServer
{
    /// <summary>
    /// The server a server update reconnects its users to ("update_server": UpdateServerProcessor's serverIp and
    /// serverPort) and the user it is done for.
    /// </summary>
    public class ServerInfo2
    {
        private readonly AuthInfo _authInfo = new AuthInfo();

        public string Address { get; set; }

        public int Port { get; set; }

        public AuthInfo GetAuthInfo()
        {
            return _authInfo;
        }
    }
}
