namespace Gate.VideoBridge.Common
{
    /// <summary>The server's base address from the bridge's settings (http, as ClientInitArgs.GetServerBaseUrl).</summary>
    internal static class ServerUrlHelper
    {
        public static string GetServerFullUrl(string serverIp, int serverPort)
        {
            return string.Format("http://{0}:{1}", serverIp, serverPort);
        }
    }
}
