using System.Threading.Tasks;
using System.ServiceModel;
using ParsecPlugin.Onvif.AccessControlService;
using ParsecPlugin.Two_Factor_Verification;

namespace ParsecPlugin.TwoFactorVerification
{
    /// <summary>
    /// Access control service client used to list doors and send back access decisions.
    /// </summary>
    internal class AccessControlClient
    {
        private readonly PACSPortClient _client;

        public AccessControlClient(string address, string userName, string password)
        {
            var outerUri = new EndpointAddress(address);
            var binding = _9kqFVORALsMvhq9IXVmnI5hIGdk._CuLElAOOdDdG84EfiMkFK0gJnUA();
            _client = new PACSPortClient(binding, outerUri);
            // Credentials are attached to the endpoint once, before any call.
            _VeCzr5BPdHzfQeCCTB1SUi6SL4p._2elKbc0jymPZmI7eJGJar41USok(_client.Endpoint, userName, password);
        }

        public async Task<AccessPointInfo[]> GetAccessPoints()
        {
            // Doors are fetched in a single request capped at 1000 items, starting with an empty
            // continuation point.
            int itemLimit = 1000;
            string empty = string.Empty;
            GetAccessPointInfoListRequest request = new GetAccessPointInfoListRequest(itemLimit, empty);
            return (await _client.GetAccessPointInfoListAsync(request)).AccessPointInfo;
        }

        public async Task SendExternalAuthorization(string accessPointId, string credentialToken, Decision decision)
        {
            // Sends the decision for one credential at one door with an empty reason.
            await _client.ExternalAuthorizationAsync(accessPointId, credentialToken, "", decision);
        }
    }
}
