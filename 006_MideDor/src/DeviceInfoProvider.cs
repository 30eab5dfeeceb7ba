/*
 * Queries device firmware information using the asynchronous Begin/End pattern.
 * BeginGetCapabilities starts a request to /common/info.cgi and returns its IAsyncResult.
 * EndGetCapabilities reads the response as UTF-8, strips the HTML wrapper and pulls the version
 * and build values with two regexes. It combines them into the DeviceCapabilities description.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;

using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Получение сведений об устройстве и его возможностях.
/// </summary>
public class DeviceInfoProvider : CapabilitiesProviderBase
{
	/// <summary>
	/// The lazy capture with Multiline stops at the first end of line. With CRLF line endings a
	/// trailing carriage return stays in the value, because $ matches only before a line feed.
	/// </summary>
	private readonly Regex _versionRegex = new Regex(@"version=(?<version>.*?)$",
		RegexOptions.Multiline | RegexOptions.IgnoreCase);

	private readonly Regex _buildRegex = new Regex(@"build=(?<build>.*?)$",
		RegexOptions.Multiline | RegexOptions.IgnoreCase);

	public DeviceInfoProvider(ConnectionParameters connectionParameters)
		: base(connectionParameters)
	{
	}

	/// <summary>
	/// Запрашивает способности устройства
	/// </summary>
	public override IAsyncResult BeginGetCapabilities(AsyncCallback callback, object asyncState)
	{
		var path = new CgiRequest2(ConnectionParameters, "/common/info.cgi");
		WebRequest request = WebRequestFactory.CreateWebRequest(path);
		IAsyncResult result = request.AsyncGetReadableStream(null, callback, asyncState);
		return result;
	}

	/// <summary>
	/// Завершает запрос на получение способностей устройства
	/// </summary>
	public override DeviceCapabilities EndGetCapabilities(IAsyncResult result)
	{
		string response = result.ReadResponseAsUtf8String();
		response = ResponseDecoder.RemoveHtmlBody(response);
		// If a key is missing, its group value is empty and the description is still built. For
		// example, "version=1.02" and "build=05" give "1.02 Build: 05".
		string version = _versionRegex.Match(response).Groups["version"].Value;
		string build = _buildRegex.Match(response).Groups["build"].Value;
		return new DeviceCapabilities(string.Format("{0} Build: {1}", version, build));
	}
}
