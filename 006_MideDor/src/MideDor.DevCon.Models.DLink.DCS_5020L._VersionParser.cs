/*
 * Fetches the firmware version asynchronously: Begin sends a GET to /isystem.cgi, and End reads
 * the text, cleans it, extracts the FirmwareVersion value and wraps it in DeviceCapabilities.
 */
using System.Text.RegularExpressions;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

public class DLinkCapabilitiesRequester : CapabilitiesRequesterBase
{
	/// <summary>
	/// With Multiline, the lazy group captures up to the end of the line. For example,
	/// "FirmwareVersion=1.02\nModel=x" yields "1.02".
	/// </summary>
	private readonly Regex _version = new Regex("FirmwareVersion=(?<version>.*?)$", RegexOptions.Multiline | RegexOptions.IgnoreCase);

	public DLinkCapabilitiesRequester(ConnectionParameters connectionParameters)
		: base(connectionParameters)
	{

	}

	public override System.IAsyncResult BeginRequestCapabilities(
		System.AsyncCallback callback, object state)
	{
		var cmdGenerator = new RequestSettings(ConnectionParameters, "/isystem.cgi");
		var cmds = WebRequestFactory.CreateGetRequest(cmdGenerator);

		var result = HttpAsyncRequester.BeginGetString(cmds, null, callback, state);

		return result;
	}

	public override DeviceCapabilities EndGetCapabilities(System.IAsyncResult asyncResult)
	{
		string result = HttpAsyncRequester.EndGetString(asyncResult);

		result = ResponseCleaner.Clean(result);

		// If nothing matches, the group's Value is an empty string, so the capabilities carry an
		// empty version and no exception is thrown.
		string version = _version.Match(result)
			.Groups["version"].Value;

		return new DeviceCapabilities(version);
	}
}
