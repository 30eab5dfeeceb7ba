/*
 * Reads a camera's firmware version and build date through one asynchronous CGI request.
 * BeginGetCapabilities sends the list request for the Properties.Firmware group and returns the
 * pending result. EndGetCapabilities takes that result, reads the reply as UTF-8, HTML-decodes it,
 * extracts both values with the two regexes built in the constructor, and joins them into one
 * capabilities string.
 */
using System.Net;
using System.Text.RegularExpressions;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// <see cref="CapabilitiesProviderBase"/>
/// </summary>
public class FirmwareVersionReader : CapabilitiesProviderBase
{
    #region Private fields

    private readonly Regex _versionRegex;
    private readonly Regex _buildRegex;

    #endregion

    #region .ctor

    /// <summary>
    /// См. базовый класс
    /// </summary>
    public FirmwareVersionReader(ConnectionParameters connectionParameters) : base(connectionParameters)
    {
        // Multiline lets $ match at each line end, so the lazy capture stops at the end of the
        // Firmware.Version line.
        this._versionRegex =
                       new Regex(@"Firmware.Version=(?<version>.*?)$",
                                 RegexOptions.IgnoreCase | RegexOptions.Multiline);

        this._buildRegex =
                       new Regex(@"Firmware.BuildDate=(?<build>.*?)$",
                                 RegexOptions.IgnoreCase | RegexOptions.Multiline);
    }

    #endregion

    #region Public impls

    /// <summary>
    /// <see cref="CapabilitiesProviderBase.BeginGetCapabilities"/>
    /// </summary>
    public override System.IAsyncResult BeginGetCapabilities(System.AsyncCallback cb, object stateObj)
    {
        const string REQ = "/cgi-bin/admin/param?action=list&group=Properties.Firmware";
        CgiRequest2 request = new CgiRequest2(this.ConnectionParameters, REQ);

        WebRequest webRequest = WebRequestFactory.CreateWebRequest(request);

        System.IAsyncResult asyncResult = webRequest.AsyncGetReadableStream(null, cb, stateObj);
        return asyncResult;
    }

    /// <summary>
    /// <see cref="CapabilitiesProviderBase.EndGetCapabilities"/>
    /// </summary>
    public override DeviceCapabilities EndGetCapabilities(System.IAsyncResult asyncResult)
    {
        string firmResp = asyncResult.ReadResponseAsUtf8String();
        firmResp = ResponseDecoder.HtmlDecode(firmResp);
        // A missing line leaves the match unsuccessful and the group value empty, so the result
        // becomes " Build: " with blank parts instead of an exception.
        var version = this._versionRegex.Match(firmResp).Groups["version"].Value;
        var build = this._buildRegex.Match(firmResp).Groups["build"].Value;

        return new DeviceCapabilities(string.Format("{0} Build: {1}", version, build));
    }

    #endregion
}
