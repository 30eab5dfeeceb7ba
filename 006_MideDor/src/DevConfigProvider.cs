using System;
using System.Net;
using System.Text.RegularExpressions;

using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// 006 CameraRegistration.cs sets it as the Belravio Melnonex-clone service's capabilities source. The camera's
/// configuration as the family's magicBox CGI reports it (the request of the sister FirmwareVersionReader.2.cs), its
/// "version=" line the firmware version the capabilities carry.
/// </summary>
public class DevConfigProvider : CapabilitiesProviderBase
{
	private readonly Regex _versionRegex = new Regex(@"version=(?<version>.*?)\r?$",
		RegexOptions.Multiline | RegexOptions.IgnoreCase);

	public DevConfigProvider(ConnectionParameters connectionParameters)
		: base(connectionParameters)
	{
	}

	public override IAsyncResult BeginGetCapabilities(AsyncCallback callback, object asyncState)
	{
		var path = new CgiRequest2(ConnectionParameters, "/cgi-bin/magicBox.cgi?action=getSoftwareVersion");
		WebRequest request = WebRequestFactory.CreateWebRequest(path);
		return request.AsyncGetReadableStream(null, callback, asyncState);
	}

	public override DeviceCapabilities EndGetCapabilities(IAsyncResult result)
	{
		string response = result.ReadResponseAsUtf8String();
		return new DeviceCapabilities(_versionRegex.Match(response).Groups["version"].Value);
	}
}
