/*
 * Finds ONVIF devices in two ways at once: by looping WS-Discovery finds for the Device and
 * NetworkVideoTransmitter contracts, and by listening for online announcements on a UDP multicast
 * host. Both paths feed ProcessEndpointMetadata. It turns each listen URI into a device record,
 * takes brand and model from discovery scopes or, where scopes lack them, from anonymous ONVIF
 * queries, and reports the record through OnDeviceFound. StartSearch must run before StopSearch,
 * which uses the cancellation source and host that StartSearch creates; Dispose stops only a
 * search that was started.
 */
using DeviceFinderBase = FinderBase;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Xml;
using System.Runtime;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.Discovery;
using MideDor.DevCon.Onvif.Core;
using ParsecPlugin.Onvif.Clients;

/// <summary>
/// Поиск устройств по протоколу ONVIF
/// </summary>
public class OnvifDeviceFinder : DeviceFinderBase, IDisposable
{
	private const string DefaultBrandName = "ONVIF";

	private const string DefaultModelName = "Compatible device";

	/// <summary>
	/// Shared by all instances and keyed by host in TryGetDeviceInformation, so repeated failures
	/// from the same camera are throttled rather than logged on every probe or announcement.
	/// </summary>
	private static readonly RateLimitedLogger deviceInfoLogger = new RateLimitedLogger(3600000, false);

	private CancellationTokenSource cancellationSource;

	private System.ServiceModel.ServiceHost announcementHost;

	public override string GetName()
	{
		return "OnvifDeviceFinder";
	}

	public override void StartSearch()
	{
        // A new source for each start; both contract finders share its token, so one Cancel in
        // StopSearch ends both loops.
        this.cancellationSource = new CancellationTokenSource();
		this.StartContractFinder(new XmlQualifiedName("Device", "http://www.onvif.org/ver10/device/wsdl"));
		this.StartContractFinder(new XmlQualifiedName("NetworkVideoTransmitter", "http://www.onvif.org/ver10/network/wsdl"));
		var announcementService = new AnnouncementService();
		announcementService.OnlineAnnouncementReceived += this.OnOnlineAnnouncementReceived;
		// The host wraps the existing service instance, so announcements reach the handler
		// attached above.
		this.announcementHost = new System.ServiceModel.ServiceHost(announcementService, new Uri[0]);
		var udpannouncementEndpoint = new UdpAnnouncementEndpoint(DiscoveryVersion.WSDiscoveryApril2005);
		var customBinding = udpannouncementEndpoint.Binding as CustomBinding;
		// Same multicast element that ContractFinder adds to its discovery endpoint, placed first
		// in the element list.
		customBinding?.Elements.Insert(0, new MulticastBindingElement(true));
		this.announcementHost.AddServiceEndpoint(udpannouncementEndpoint);
		this.announcementHost.Open();
	}

	public override void StopSearch()
	{
        this.cancellationSource.Cancel();
		this.announcementHost.Close();
	}

	public void Dispose()
	{
		if (this.cancellationSource != null)
		{
			this.StopSearch();
		}
	}

	private void StartContractFinder(XmlQualifiedName contractTypeName)
	{
		var contractFinder = new ContractFinder(contractTypeName);
		contractFinder.FindProgressChanged += this.OnContractFindProgressChanged;
		contractFinder.FindAsync(this.cancellationSource.Token);
	}

	/// <summary>
	/// Asks the device for its scopes with an anonymous ONVIF client. If the call throws, the error
	/// is logged and null is returned, so callers must check for null.
	/// </summary>
	private static IEnumerable<Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Scope> GetScopes(string host, int port, string devicePath)
    {
        var endpoints = new MideDor.DevCon.OnvifEndpoints(host, port)
        {
            DevicePath = devicePath
        };
        var security = new OnvifSecurity(
            null,
            SecurityPasswordType.Anonymous);
        var clientFactory = new OnvifClientFactory(
            endpoints,
            security);
        using (var device = clientFactory.CreateDeviceClient(true))
        {
            try
            {
                return device.GetScopes();
            }
            catch (Exception ex)
            {
                Logger.WriteExceptionInfo(
                    ex, "Не удалось получить информацию (Scopes) о камере по ONVIF, адрес: " + host);
            }
        }
		return null;
	}

	/// <summary>
	/// Queries manufacturer and model anonymously. It returns false with null output when the call
	/// throws or the manufacturer is empty, so in those cases the model is discarded too.
	/// </summary>
	private static bool TryGetDeviceInformation(string host, int port, string devicePath, out DeviceInformation deviceInformation)
    {
        var endpoints = new MideDor.DevCon.OnvifEndpoints(host, port)
        {
            DevicePath = devicePath
        };
        var security = new OnvifSecurity(
            null,
            SecurityPasswordType.Anonymous);
        var clientFactory = new OnvifClientFactory(
            endpoints,
            security);
        deviceInformation = null;
        using (var device = clientFactory.CreateDeviceClient(true))
        {
            try
            {
                string model;
                string firmwareVersion;
                string serialNumber;
                string hardwareId;
				string manufacturer = device.GetDeviceInformation(out model, out firmwareVersion, out serialNumber, out hardwareId);
				if (string.IsNullOrEmpty(manufacturer))
				{
					return false;
				}
				deviceInformation = new DeviceInformation
				{
					BrandName = manufacturer,
					ModelName = model,
					IpAddress = host,
					SupportsOnvif = true
				};
				return true;
            }
            catch (Exception ex)
            {
                deviceInfoLogger.ThrottledException(host, ex, "Could not get \"DeviceInformation\" about the camera by ONVIF. Possible cause: ONVIF discovery is not supported by device.", false);
            }
        }
		return false;
	}

	private void ProcessEndpointMetadata(EndpointDiscoveryMetadata metadata)
	{
		try
		{
			foreach (Uri uri in metadata.ListenUris)
			{
				// A listen URI without an IP address is skipped; every other listen URI of the
				// same metadata yields its own device report.
				string host = AddressParser.GetIpAddress(uri.AbsoluteUri, null);
				if (!string.IsNullOrEmpty(host))
				{
					string portText = AddressParser.GetAddressPart(AddressParser.StripScheme(uri.AbsoluteUri), Basic.Utils.Network.AddressPart.Port, null);
					var port = 0;
					if (!string.IsNullOrEmpty(portText))
					{
						// A missing or unparsable port leaves 0, and then no ONVIF port is added
						// to the device.
						int.TryParse(portText, out port);
					}
					// The standard device service path is stored as null, so no custom media path
					// is recorded; a URI ending in /onvif/device_service gives null, while one
					// ending in /dev/svc gives /dev/svc.
					string mediaPath = string.CompareOrdinal(uri.AbsolutePath, "/onvif/device_service") == 0 ? null : uri.AbsolutePath;
					string model = null;
					string brand = null;
					string hardware = null;
					// Scopes are tested with model first, so a scope containing both model/ and
					// manufacturer/ counts only as model, and a later matching scope overwrites an
					// earlier one.
					foreach (Uri scopeUri in metadata.Scopes)
					{
						if (scopeUri.AbsoluteUri.IndexOf("model/", StringComparison.InvariantCultureIgnoreCase) != -1)
						{
							model = GetLastSegment(scopeUri.AbsoluteUri);
						}
						else if (scopeUri.AbsoluteUri.IndexOf("manufacturer/", StringComparison.InvariantCultureIgnoreCase) != -1)
						{
							brand = GetLastSegment(scopeUri.AbsoluteUri);
						}
						else if (scopeUri.AbsoluteUri.IndexOf("hardware/", StringComparison.InvariantCultureIgnoreCase) != -1)
						{
							hardware = GetLastSegment(scopeUri.AbsoluteUri);
						}
					}
					// The device query runs only when the scopes lacked model or brand; a failed
					// query leaves the scope values as they were.
					if (string.IsNullOrEmpty(model) || string.IsNullOrEmpty(brand))
					{
						DeviceInformation deviceInformation;
						var received = TryGetDeviceInformation(host, port, mediaPath, out deviceInformation);
						if (received)
						{
							model = deviceInformation.ModelName;
							brand = deviceInformation.BrandName;
						}
					}
					// This second fallback runs only when both model and hardware are still empty;
					// here a hardware/ scope fills the model, not the hardware.
					if (string.IsNullOrEmpty(model) && string.IsNullOrEmpty(hardware))
					{
						IEnumerable<Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Scope> scopes = GetScopes(host, port, mediaPath);
						if (scopes != null)
						{
							foreach (Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Scope scope in scopes)
							{
								if (scope.ScopeItem.IndexOf("hardware/", StringComparison.InvariantCultureIgnoreCase) != -1)
								{
									model = GetLastSegment(scope.ScopeItem);
								}
								else if (scope.ScopeItem.IndexOf("manufacturer/", StringComparison.InvariantCultureIgnoreCase) != -1)
								{
									brand = GetLastSegment(scope.ScopeItem);
								}
							}
						}
					}
					// Model falls back to hardware and then to the fixed model name; brand falls
					// back to the name/ scope from discovery and then to the fixed brand name.
					if (string.IsNullOrEmpty(model))
					{
						model = !string.IsNullOrEmpty(hardware) ? hardware : DefaultModelName;
					}
					if (string.IsNullOrEmpty(brand))
					{
						brand = (GetNameFromScopes(metadata.Scopes) ?? DefaultBrandName);
					}
					var foundDevice = new DeviceInformation
					{
						BrandName = brand,
						ModelName = model,
						IpAddress = host,
						SupportsOnvif = true
					};
					if (port > 0)
					{
						foundDevice.AddPort(port, 80, "OnvifPort");
					}
					if (!string.IsNullOrEmpty(mediaPath))
					{
						foundDevice.AdditionalParameters.Add("OnvifMediaPath", mediaPath);
					}
					this.OnDeviceFound(foundDevice);
				}
			}
		}
		catch (Exception ex)
		{
			// An exception skips the remaining listen URIs of this metadata and is logged instead
			// of being passed to the discovery or announcement event.
			Logger.WriteExceptionInfo(
                ex, "Ошибка при парсинга данных при поиске ONVIF");
		}
	}

	private static string GetNameFromScopes(IEnumerable<Uri> scopes)
	{
		Uri uri = System.Linq.Enumerable.FirstOrDefault<Uri>(scopes, s => s.AbsoluteUri.IndexOf("name/", StringComparison.InvariantCultureIgnoreCase) != -1);
		string result = null;
		if (uri != null)
		{
			result = GetLastSegment(uri.AbsoluteUri);
		}
		return result;
	}

	private static string GetLastSegment(string uri)
	{
		// Takes the text after the last slash and unescapes it, so a scope ending in
		// manufacturer/Vendor%20X gives "Vendor X"; a URI ending in a slash gives an empty string.
		return Uri.UnescapeDataString(uri.Substring(uri.LastIndexOf('/') + 1));
	}

	private void OnOnlineAnnouncementReceived(object sender, AnnouncementEventArgs e)
	{
		ProcessEndpointMetadata(e.EndpointDiscoveryMetadata);
	}

	/// <summary>
	/// Both contract loops and the announcement host feed the same processing, and nothing here
	/// removes duplicates, so one device can be reported many times.
	/// </summary>
	private void OnContractFindProgressChanged(object sender, FindProgressChangedEventArgs e)
	{
		ProcessEndpointMetadata(e.EndpointDiscoveryMetadata);
	}
}
