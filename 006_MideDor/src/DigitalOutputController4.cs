/*
 * Switches a camera's digital output by issuing one HTTP GET to a CGI endpoint per SetOutput call,
 * with the credentials carried in the query string. A null response is logged rather than thrown.
 */
using System;
using System.Net;
using Gardalor.IpDevices.Discovery;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Utils;

public class DigitalOutputController4 : DigitalOutputsControllerBase
{
    private RequestSettings _cgiRequest;

    private readonly ConnectionParameters _conParams;

    private WebRequest _webRequest;

    private readonly CgiWebClient _requestSender = new CgiWebClient(false);

    public DigitalOutputController4(ConnectionParameters conParams)
        : base(conParams)
    {
        this._conParams = conParams;
    }

    public override void SetOutput(int outputIndex, int state)
    {
        // Login and password are URL-escaped, with null treated as empty, and the index becomes
        // one-based: outputIndex 0 with state 1 yields SET_DO=1,1.
        String text = String.Format("/cgi-bin/encoder?USER={0}&PWD={1}&SET_DO={2},{3}", Uri.EscapeDataString(this._conParams.Login ?? String.Empty), Uri.EscapeDataString(this._conParams.Password ?? String.Empty), outputIndex + 1, state);
        // The request settings and web request are rebuilt and overwritten on each call.
        this._cgiRequest = new RequestSettings(this._conParams, text);
        this._webRequest = WebRequestFactory.CreateGetRequest(this._cgiRequest);
        String rawResponse = this._requestSender.DownloadString(this._webRequest, null, null, null);
        if (rawResponse == null)
        {
            ErrorLogger.LogError("{B0DCAB6B-76E5-4219-A9BA-23476782C810}");
        }
    }
}
