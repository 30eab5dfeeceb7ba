namespace Gate.VideoBridge.Common
{
    /// <summary>The server's base address from the bridge's settings (http, as ClientInitArgs.GetServerBaseUrl).</summary>
    internal static class ServerUrlHelper
    {
        public static string GetServerFullUrl(string serverIp, int serverPort)
        {
            return string.Format("http://{0}:{1}", serverIp, serverPort);
        }

        /// <summary>The same address under the name 051's connection page calls it by (UserCommonSettings).</summary>
        public static string GetServerAdress(string serverIp, int serverPort)
        {
            return GetServerFullUrl(serverIp, serverPort);
        }
    }
}
