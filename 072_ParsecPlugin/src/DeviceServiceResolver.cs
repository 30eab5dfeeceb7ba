/*
 * Finds the addresses of an ONVIF device's access-control and events services through its
 * device-management endpoint. The constructor builds a client for "<xaddr>/onvif/device_service"
 * on a no-addressing binding. Each lookup calls GetServices and moves the matching service's path
 * onto the stored base address.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using GUISDK.Helpers;
using ParsecPlugin.Onvif.DeviceManagementService;
using DeviceClient = MideDor.OnvifDeviceManagment.DeviceClient;
using GetServicesResponse = Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.GetServicesResponse;

internal class DeviceServiceResolver
{
    private readonly string _xaddr;
    private readonly DeviceClient _client;

    /// <summary>
    /// xaddr is used as a prefix with paths appended directly, so it should end without a trailing
    /// slash.
    /// </summary>
    public DeviceServiceResolver(string xaddr)
    {
        _xaddr = xaddr;
        var address = new EndpointAddress(string.Format("{0}/onvif/device_service", xaddr));
        Binding binding = BindingFactory.CreateNoneAddressingBinding();

        _client = new DeviceClient(binding, address);
        _client.ClientCredentials.UserName.UserName = "anonymous"; // Mono's WCF asks a user name for the HTTP Digest transport (used only on a challenge); GetServices is asked with no login
    }

    public async Task<string> GetAccessControlUrlAsync()
    {
        return await GetServiceUri("accesscontrol");
    }

    public async Task<string> GetEventsUrlAsync()
    {
        return await GetServiceUri("events");
    }

    /// <summary>
    /// Takes the first service whose namespace contains the given text, ignoring case, and keeps
    /// only its path and query. A reported address with path /onvif/events therefore becomes _xaddr
    /// followed by /onvif/events, whatever host the device reported. First throws if no namespace
    /// matches.
    /// </summary>
    private async Task<string> GetServiceUri(string uri)
    {
        // Every lookup issues its own request; nothing is cached between calls.
        GetServicesResponse getServicesResponse = await _client.GetServicesAsync(true);
        var xaddr =
            new Uri(getServicesResponse.Service.First(s => s.Namespace.ContainsInvariantIgnoreCase(uri)).XAddr).
                PathAndQuery;

        return string.Format("{0}{1}", _xaddr, xaddr);
    }
}
