using System.Net;

namespace Gardalor.Client
{
    /// <summary>
    /// The web proxy the bot service is reached through (BotServiceSettings.ProxySettings); no address: none.
    /// </summary>
    [System.Serializable]
    [GardalorSerializable]
    public class WebProxySettings
    {
        public string Address { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }

    /// <summary>
    /// Makes the web proxy of the settings for the bot service's requests (BotServiceClient2); without an address
    /// the request goes straight to the service.
    /// </summary>
    public class ProxyFactory : IService
    {
        public IWebProxy CreateProxy(WebProxySettings settings)
        {
            if (string.IsNullOrEmpty(settings?.Address))
                return null;

            var proxy = new WebProxy(settings.Address);
            if (!string.IsNullOrEmpty(settings.UserName))
                proxy.Credentials = new NetworkCredential(settings.UserName, settings.Password);
            return proxy;
        }
    }
}
