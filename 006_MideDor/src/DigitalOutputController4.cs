using System;
using System.Net;
using Gardalor.Camera.FrameProducing;
using Gardalor.Camera.FrameProducing.Onvif;
using Gardalor.Camera.FrameProducing.Onvif.Protocol.Events;
using Gardalor.IpDevices.Discovery;
using Gardalor.Frames;
using Gardalor.Camera.FrameProducing.Internal;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Utils;

public class DigitalOutputController4 : DigitalOutputsBase
{
    private CgiRequest2 _cgiRequest;

    private readonly ConnectionParameters _conParams;

    private WebRequest _webRequest;

    private readonly HttpRequestSender _requestSender = new HttpRequestSender(false);

    public DigitalOutputController4(ConnectionParameters conParams)
        : base(conParams)
    {
        this._conParams = conParams;
    }

    public override void SetDigitalOutput(int outputIndex, int state)
    {
        // Output indexes are zero-based for callers, but the device command counts from one, so
        // index 0 is sent as SET_DO=1,state.
        String text = String.Format("/cgi-bin/encoder?USER={0}&PWD={1}&SET_DO={2},{3}", this._conParams.Login, this._conParams.Password, outputIndex + 1, state);
        this._cgiRequest = new CgiRequest2(this._conParams, text);
        this._webRequest = WebRequestFactory.CreateWebRequest(this._cgiRequest);
        String rawResponse = this._requestSender.GetResponse(this._webRequest, null, null, null);
        // A null response is only logged. The call returns normally, and the caller gets no sign
        // that the output did not switch.
        if (rawResponse == null)
        {
            Logger.LogError("{B0DCAB6B-76E5-4219-A9BA-23476782C810}");
        }
    }
}
