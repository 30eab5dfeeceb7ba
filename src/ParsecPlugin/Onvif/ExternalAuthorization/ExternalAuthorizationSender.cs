/*
 * Sends an external authorization decision for an access point in two steps. It first asks the
 * device service, at the address built from the server settings, for the access-control URL. It
 * then opens a client at that URL with the stored user name and password and sends the decision.
 * Both proxies are made anew on every call, so changes to the settings object take effect on the
 * next send.
 */
using ParsecPlugin.Onvif.AccessControlService;
using System.Threading.Tasks;
using OnvifDeviceServiceProxy = DeviceServiceResolver;
using ExternalAuthorizationServiceProxy = ParsecPlugin.TwoFactorVerification.AccessControlClient;

namespace ParsecPlugin.Onvif.ExternalAuthorization
{
    internal class ExternalAuthorizationSender
    {
        private readonly OnvifServerSettings _serverSettings;

        public ExternalAuthorizationSender(OnvifServerSettings serverSettings)
        {
            _serverSettings = serverSettings;
        }

        public async Task SendExternalAuthorization(string sourceAccessPointToken, string onvifFactorKey, Decision decision)
        {
            var deviceService = new OnvifDeviceServiceProxy(_serverSettings.GetDeviceService());
            var externalAuthorizationAddress = await deviceService.GetAccessControlUrlAsync();
            var externalAuthorizationService = new ExternalAuthorizationServiceProxy(
                externalAuthorizationAddress,
                _serverSettings.UserName,
                _serverSettings.UserPassword);
            await externalAuthorizationService.SendExternalAuthorization(sourceAccessPointToken, onvifFactorKey, decision);
        }
    }
}
