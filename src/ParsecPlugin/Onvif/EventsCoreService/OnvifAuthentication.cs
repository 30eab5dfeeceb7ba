using System.ServiceModel.Description;

namespace ParsecPlugin.Onvif.EventsCoreService
{
    /// <summary>
    /// Logs an ONVIF client in (used by EventsSubscriber): the endpoint's HTTP Digest login, which the binding's
    /// transport asks for, and the WS-Security UsernameToken header of each request.
    /// </summary>
    internal static class OnvifAuthentication
    {
        public static void SetBinding(ServiceEndpoint endpoint, string userName, string password)
        {
            var credentials = endpoint.Behaviors.Find<ClientCredentials>();
            if (credentials == null)
                endpoint.Behaviors.Add(credentials = new ClientCredentials());
            credentials.HttpDigest.ClientCredential = new System.Net.NetworkCredential(userName, password);
            credentials.UserName.UserName = userName;
            credentials.UserName.Password = password;
            endpoint.AddDigestCredentials(userName, password);
        }
    }
}
