/*
 * Wraps a generated ONVIF access-control SOAP client that is built in the constructor from an
 * endpoint address, a binding from BindingFactory and digest credentials. GetAccessPoints lists
 * the device's access points, and SendExternalAuthorization passes a decision for a credential
 * presented at one of them.
 */
using System.Threading.Tasks;
using System.ServiceModel;
using ParsecPlugin.Onvif.AccessControlService;

namespace ParsecPlugin.TwoFactorVerification
{
    internal class AccessControlClient
    {
        private readonly PACSPortClient _client;

        public AccessControlClient(string address, string userName, string password)
        {
            var outerUri = new EndpointAddress(address);
            var binding = BindingFactory.CreateNoneAddressingBinding();
            _client = new PACSPortClient(binding, outerUri);
            _client.Endpoint.AddDigestCredentials(userName, password);
            // This sets the user name a second time on ClientCredentials, separately from the
            // digest credentials added on the line above.
            _client.ClientCredentials.UserName.UserName = userName; // Mono's WCF asks a user name for the HTTP Digest transport
        }

        public async Task<AccessPointInfo[]> GetAccessPoints()
        {
            // This makes one request with a limit of 1000 and an empty second argument, and no
            // further pages are requested.
            int itemLimit = 1000;
            string empty = string.Empty;
            GetAccessPointInfoListRequest request = new GetAccessPointInfoListRequest(itemLimit, empty);
            return (await _client.GetAccessPointInfoListAsync(request)).AccessPointInfo;
        }

        public async Task SendExternalAuthorization(string accessPointId, string credentialToken, Decision decision)
        {
            // The third argument is always sent empty.
            await _client.ExternalAuthorizationAsync(accessPointId, credentialToken, "", decision);
        }
    }
}
