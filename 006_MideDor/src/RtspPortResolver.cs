/*
 * Finds the device's RTSP port by fetching /Management/port.asp and reading the number assigned to
 * rtspport.value, falling back to 554.
 */
using Gardalor;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using HttpRequestSender = CgiWebClient;

internal class RtspPortResolver
{
    private readonly ConnectionParameters _conParams;
    private readonly ITcpClientFactory _clientFactory;
    private readonly HttpRequestSender _requestSender = new HttpRequestSender(false);
    /// <summary>
    /// The lookbehind keeps only the digits and ignores case and spacing: for a page containing
    /// "RtspPort.value = 8554;" the match is "8554".
    /// </summary>
    private readonly Regex _rtspPortRegex = new Regex(@"(?<=rtspport\.value\s*=\s*)\d+", RegexOptions.IgnoreCase);

    public RtspPortResolver(ConnectionParameters connectionParameters, ITcpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
        _conParams = connectionParameters;
    }

    public int ResolvePort()
    {
        string response = string.Empty;
        // Direct channels fetch the page with the CGI web client, while push device channels go
        // through the client factory's request.
        if (!_conParams.PushDeviceChannel)
        {
            CgiRequest2 request = new CgiRequest2(_conParams, "/Management/port.asp");
            WebRequest streamListRequest = WebRequestFactory.CreateWebRequest(request);
            response = _requestSender.DownloadString(streamListRequest);
        }
        else
        {
            IWebRequest webRequest = _clientFactory.CreateWebRequest(_conParams, "/Management/port.asp");
            webRequest.Method = "GET";
            IWebResponse getCamPortStaResponse = webRequest.GetResponse();
            response = getCamPortStaResponse.GetBody();
            webRequest.Close();
        }

        // An empty page, or one with no match, yields 554 without attempting conversion.
        if (string.IsNullOrEmpty(response) || !_rtspPortRegex.Match(response).Success)
            return 554;

        // The value 554 is also passed as the conversion's second argument.
        return Basic.ConvertHelper.StringToInt(_rtspPortRegex.Match(response).Value, 554);
    }
}
