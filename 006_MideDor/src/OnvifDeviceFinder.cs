/*
 * Finds ONVIF devices by combining active WS-Discovery probes with passive listening for online
 * announcements, and turns each reported endpoint into a DeviceInformation record added to the
 * base collection. StartSearch creates a shared cancellation source, starts one probe per contract
 * type and opens a ServiceHost on a multicast UDP announcement endpoint; both paths feed
 * Receiver_OnlineReceived. That method fills in model and brand from discovery scopes, then from
 * the device's own ONVIF GetDeviceInformation and GetScopes calls, and finally from fixed
 * defaults. StopSearch cancels the probes and closes the host, and Dispose calls it.
 */
using Basic;

using Gardalor.IpDevices.Discovery;


using System;
using System.Collections.Generic;

using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Discovery;

using MideDor;

using MideDor.OnvifDeviceManagment;
using MideDor.DevCon.Onvif.Core;


/// <summary>
/// Обнаружение ONVIF-устройств через WS-Discovery: периодические запросы поиска и прослушивание анонсов.
/// </summary>
public class OnvifDeviceFinder : DeviceFinderBase4, IDisposable
{
    private const string Const_ONVIF = "ONVIF";

    private const string Const_CompatibleDevice = "Compatible device";

    /// <summary>
    /// Shared across all finder instances and used only for GetDeviceInformation failures, with the
    /// device IP passed as the first argument.
    /// </summary>
    private static readonly RateLimitedLogger _errorLogger = new RateLimitedLogger(3600000, false);

    /// <summary>
    /// Created in StartSearch; its token is given to both probes, so the one Cancel in StopSearch
    /// stops them all.
    /// </summary>
    System.Threading.CancellationTokenSource _cts = null;

    System.ServiceModel.ServiceHost _serviceHost = null;

    public override string GetFinderName() { return "OnvifDeviceFinder"; }

    public override void StartSearch()
    {
        _cts = new System.Threading.CancellationTokenSource();

        // Probe results and announcements all go through Receiver_OnlineReceived, which can
        // therefore run on several threads at once, since each probe runs on its own long-running
        // task.
        SendContinuousRequest(new System.Xml.XmlQualifiedName("Device", "http://www.onvif.org/ver10/device/wsdl"));
        SendContinuousRequest(new System.Xml.XmlQualifiedName("NetworkVideoTransmitter", "http://www.onvif.org/ver10/network/wsdl"));

        AnnouncementService announceService = new AnnouncementService();
        announceService.OnlineAnnouncementReceived += (s, e) => Receiver_OnlineReceived(e.EndpointDiscoveryMetadata);

        _serviceHost = new ServiceHost(announceService);

        UdpAnnouncementEndpoint announcementEndpoint = new UdpAnnouncementEndpoint(DiscoveryVersion.WSDiscoveryApril2005);

        // Same multicast marking as the probe client uses, applied only when the announcement
        // binding is a CustomBinding.
        var multicastBindingElement = announcementEndpoint.Binding as System.ServiceModel.Channels.CustomBinding;

        if (multicastBindingElement != null)
            multicastBindingElement.Elements.Insert(0, new MulticastBindingElement(true));

        _serviceHost.AddServiceEndpoint(announcementEndpoint);
        _serviceHost.Open();
    }

    /// <summary>
    /// The returned task is not kept; the probe ends when _cts is cancelled and logs its own
    /// errors.
    /// </summary>
    private void SendContinuousRequest(System.Xml.XmlQualifiedName type)
    {
        OnvifDiscoveryProbe findAsyncStarter = new OnvifDiscoveryProbe(type);

        findAsyncStarter.FindProgressChanged += new EventHandler<FindProgressChangedEventArgs>(findAsyncStarter_FindProgressChanged);
        findAsyncStarter.StartSearchAsync(_cts.Token);
    }

    /// <summary>
    /// Either field is still null if StartSearch never ran; the null checks let StopSearch and
    /// Dispose be called in that case.
    /// </summary>
    public override void StopSearch()
    {
        if (_cts != null)
            _cts.Cancel();

        if (_serviceHost != null)
            _serviceHost.Close();
    }

    public void Dispose()
    {
        StopSearch();
    }

    private void findAsyncStarter_FindProgressChanged(object sender, FindProgressChangedEventArgs e)
    {
        Receiver_OnlineReceived(e.EndpointDiscoveryMetadata);
    }

    /// <summary>
    /// Each listen URI of one endpoint yields its own DeviceInformation, and URIs whose host cannot
    /// be extracted are skipped. An exception stops processing of the remaining URIs of this
    /// endpoint and is logged.
    /// </summary>
    void Receiver_OnlineReceived(EndpointDiscoveryMetadata endpointDiscoveryMetadata)
    {
        try
        {
            foreach (var item in endpointDiscoveryMetadata.ListenUris)
            {
                string ip = NetworkAddressHelper.ExtractHostFromUri(item.AbsoluteUri);
                if (string.IsNullOrEmpty(ip))
                    continue;


                string portStr = NetworkAddressHelper.ExtractPortFromUri(item.AbsoluteUri);
                // Port stays 0 when the URI gives no port text or the text is not a number
                // (TryParse leaves 0 on failure), and then no OnvifPort is added below.
                int port = 0;
                if (!string.IsNullOrEmpty(portStr))
                    int.TryParse(portStr, out port);

                // The default ONVIF device service path becomes null, so only a nonstandard path
                // such as /cam1/device is passed to the ONVIF clients and stored as
                // OnvifMediaPath.
                string path = String.CompareOrdinal(item.AbsolutePath, "/onvif/device_service") == 0 ? null : item.AbsolutePath;

                string name = null;
                string brand = null;
                string hardware = null;

                // Scopes are matched by substring in the order model, manufacturer, hardware, so a
                // scope containing several keys sets only the first; a later matching scope
                // overwrites an earlier value.
                foreach (Uri scope in endpointDiscoveryMetadata.Scopes)
                {
                    if (scope.AbsoluteUri.IndexOf("model/", StringComparison.InvariantCultureIgnoreCase) != -1)
                        name = GetInfoFromScopeItem(scope.AbsoluteUri);

                    else if (scope.AbsoluteUri.IndexOf("manufacturer/", StringComparison.InvariantCultureIgnoreCase) != -1)
                        brand = GetInfoFromScopeItem(scope.AbsoluteUri);

                    else if (scope.AbsoluteUri.IndexOf("hardware/", StringComparison.InvariantCultureIgnoreCase) != -1)
                        hardware = GetInfoFromScopeItem(scope.AbsoluteUri);
                }

                //Может быть модель не отдана в Scopes, но есть по ONVIF
                if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty(brand))
                {
                    Gardalor.IpDevices.Discovery.DeviceInformation after;
                    // On success both values are replaced, even one already found in scopes, and
                    // the device's ModelName may itself be empty.
                    bool bInformationGot = GetDeviceInformation(ip, port, path, out after);

                    if (bInformationGot)
                    {
                        name = after.ModelName;
                        brand = after.BrandName;
                    }
                }

                // Runs only when neither model nor hardware is known. In this lookup a hardware
                // scope sets name, a manufacturer scope sets brand, and model scopes are not
                // checked.
                if (String.IsNullOrEmpty(name) && String.IsNullOrEmpty(hardware))
                {
                    //если не отдаётся информация в общем пункте, то запрашиваем Scopes у устройства на ONVIF-порту
                    var scopes = GetScopes(ip, port, path);
                    if (scopes != null)
                    {
                        foreach (var scope in scopes)
                        {
                            if (scope.ScopeItem.IndexOf("hardware/", StringComparison.InvariantCultureIgnoreCase) != -1)
                                name = GetInfoFromScopeItem(scope.ScopeItem);
                            else if (scope.ScopeItem.IndexOf("manufacturer/", StringComparison.InvariantCultureIgnoreCase) != -1)
                                brand = GetInfoFromScopeItem(scope.ScopeItem);
                        }
                    }
                }

                //Устройства с неизвестной моделью создавать нельзя, поэтому такое делаем, если указание модели и звания нельзя получить
                if (string.IsNullOrEmpty(name))
                {
                    // Hardware from the discovery scopes is the first fallback; otherwise the
                    // fixed Compatible device label is used, the same model name OnvifPlugin
                    // registers.
                    if (!String.IsNullOrEmpty(hardware))
                        name = hardware;
                    else
                        name = Const_CompatibleDevice;
                }

                //Если в результате поиска бренд не указан, то попытаться определить по scopes
                if (string.IsNullOrEmpty(brand))
                {
                    string brandAttempt = GetBrand_FromScope(endpointDiscoveryMetadata.Scopes);
                    brand = brandAttempt ?? Const_ONVIF; //если не получилось определить - то просто указывает базовый ONVIF
                }

                var deviceSummary = new Gardalor.IpDevices.Discovery.DeviceInformation
                    {
                        BrandName = brand,
                        ModelName = name,
                        IpAddress = ip,
                        SupportsOnvif = true,
                    };

                // The device's port is added with 80 as the second argument, the same value used
                // in the plugin's OnvifPort descriptor.
                if (port > 0)
                    deviceSummary.AddPort(port, 80, "OnvifPort");

                if (!string.IsNullOrEmpty(path))
                    deviceSummary.AdditionalParameters.Add("OnvifMediaPath", path);

                AddDeviceInformationToCollection(deviceSummary);
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(ex, "Ошибка при парсинга данных при поиске ONVIF");
        }
    }

    /// <summary>
    /// Queries the device anonymously over ONVIF for its scopes; on any error it logs and returns
    /// null, which the caller treats as no extra data.
    /// </summary>
    private static IEnumerable<MideDor.OnvifDeviceManagment.Scope> GetScopes(string ip, int port, string path)
    {
        var endpoints = new OnvifEndpoints(ip, port, false) { DeviceServicePath = path };
        var authenticator = new OnvifAuthenticator(null, false, SecurityPasswordType.Anonymous);
        var service = new OnvifDeviceContext(endpoints, authenticator);


        using (var client = service.CreateDeviceClient(true))
        {
            try
            {
                return client.GetScopes();
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(ex, "Не удалось получить информацию (Scopes) о камере по ONVIF, адрес: " + ip);
            }
        }

        return null;
    }

    /// <summary>
    /// Makes an anonymous ONVIF GetDeviceInformation call. It returns true with a filled summary
    /// only when the manufacturer is non-empty, and false with a null summary otherwise, including
    /// on errors; the model may still be empty when true is returned.
    /// </summary>
    private static bool GetDeviceInformation(string ip, int port, string path, out Gardalor.IpDevices.Discovery.DeviceInformation deviceSummary)
    {
        var endpoints = new OnvifEndpoints(ip, port, false) { DeviceServicePath = path };
        var authenticator = new OnvifAuthenticator(null, false, SecurityPasswordType.Anonymous);
        var service = new OnvifDeviceContext(endpoints, authenticator);


        deviceSummary = null;
        using (var client = service.CreateDeviceClient(true))
        {
            try
            {
                string model, firmwareVersion, serialNumber, hardwareId;
                var manufacturer = client.GetDeviceInformation(out model, out firmwareVersion, out serialNumber, out hardwareId);

                if (!string.IsNullOrEmpty(manufacturer))
                {
                    deviceSummary = new Gardalor.IpDevices.Discovery.DeviceInformation
                    {
                        BrandName = manufacturer,
                        ModelName = model,
                        IpAddress = ip,
                        SupportsOnvif = true,
                    };

                    return true;
                }
            }
            catch (Exception ex)
            {
                _errorLogger.ThrottledException(ip, ex, "Could not get \"DeviceInformation\" about the camera by ONVIF. Possible cause: ONVIF discovery is not supported by device.", false);
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the decoded last segment of the first scope containing name/, or null when there is
    /// none.
    /// </summary>
    private static string GetBrand_FromScope(IEnumerable<System.Uri> scopes)
    {
        Uri nameUri = scopes.FirstOrDefault(s => s.AbsoluteUri.IndexOf("name/", StringComparison.InvariantCultureIgnoreCase) != -1);
        string bestBrand = (nameUri != null) ? GetInfoFromScopeItem(nameUri.AbsoluteUri) : null;

        return bestBrand;
    }

    /// <summary>
    /// Takes the text after the last slash and URL-decodes it, so .../model/IPC%2D1 gives IPC-1.
    /// Without a slash LastIndexOf gives -1, so the whole string is used; a trailing slash gives an
    /// empty string.
    /// </summary>
    private static string GetInfoFromScopeItem(string scopeItem)
    {
        return Uri.UnescapeDataString(scopeItem.Substring(scopeItem.LastIndexOf('/') + 1));
    }
}
