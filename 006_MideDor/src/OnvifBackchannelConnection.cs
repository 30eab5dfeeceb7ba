/*
 * RTSP connection that opens an ONVIF audio backchannel next to the video and audio tracks.
 * Connect runs the setup steps in a fixed order and stops with false at the first one that fails.
 * The OPTIONS request carries the ONVIF backchannel Require header. Each SETUP request is built by
 * _GetXxxSetupRequestText with its own ctype value.
 */
using Basic;
using Basic.Protocols.RtspRtp.Rtsp;
using System;
using Gardalor;
using Gardalor.GardalorUtilities;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.Frames.Video.IFrameExpecting;
using Gardalor.IpDevices.BaseServices.Media;
using Gardalor.IpDevices.Exceptions;
using Gardalor.MediaAlgorithms;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Класс для работы с устройствами KENO КН-ПВН1ШС по rtsp
/// </summary>
internal class OnvifBackchannelConnection : RtspConnectionBase
{
    /// <summary>
    /// Sent with OPTIONS to tell the server that the client requires the ONVIF backchannel feature.
    /// </summary>
    private const string _sRequire = @"Require: www.onvif.org/ver20/backchannel";

    public OnvifBackchannelConnection(StreamRequest b, Gardalor.ITcpClientFactory c) : base(b, c)
    {
    }


    public override bool Connect()
    {
        try
        {
            Logger.WriteBaseMessageBegDetailed("RTSP connection" + Environment.NewLine +
                                                      "Type: " + _GetVideoFramesType());

            if (!_SetupRtsp_TransRtFix())
                return false;


            if (!_IsAudioSupported() && !_SetupRtsp_TransRtFix())
                return false;
            

            if (!_SetupAudioBackchannelOnvif())
                return false;

            if (!_SetupVideo())
                return false;

            if (!_SetupAudio())
                return false;

            if (!_PlayRtspSession_TransRt())
                return false;

            return _FinishConnection();
        }
        catch (UnauthorizedException)
        {
            // Authorization failures are passed on to the caller; every other exception is logged
            // and turns into a false result.
            throw;
        }
        catch (Exception ex)
        {
            Logger.WriteLineException(ex, @"Could not connect via RTSP");
            return false;
        }
    }

    protected override string BuildOptionsRequest()
    {
        var request = base.BuildOptionsRequest();
        request = _InsertToRtspRequest(request, _sRequire);
        return request;
    }

    protected override string GetVideoSetupRequest()
    {
        var req = _GetXxxSetupRequestText("video");

        return req;
    }

    protected override string GetAudioSetupRequest()
    {
        var req = _GetXxxSetupRequestText("audio");

        return req;
    }

    protected override string GetAudioBackchannelSetupRequest()
    {
        var req = _GetXxxSetupRequestText("audioback");

        return req;
    }

    private string _GetXxxSetupRequestText(string ctype)
    {
        // Each call uses the next CSeq and the next two interleaved channel numbers, evaluated
        // left to right. If _nRvideo is 0, the first SETUP gets interleaved=0-1 and the next one
        // gets 2-3.
        string ret = string.Format("SETUP rtsp://{0}:{1}{2}/?ctype={3} RTSP/1.0\r\n", cameraHost, cameraHttpPort, queryString, ctype) +
                     string.Format("CSeq: {0}\r\n", RtspSessionInfo._sCseq++) +
                     string.Format("User-Agent: {0}\r\n", RtspSessionInfo._sUserAgent) +
                     string.Format("Transport: RTP/AVP/TCP;unicast;interleaved={0}-{1}\r\n\r\n", RtspSessionInfo._nRvideo++, RtspSessionInfo._nRvideo++);
        // The authorization header is added only once an auth type is known, and the Session
        // header only after a session ID has been received.
        if (_AuthType != AuthenticationType.Unknown)
        {
            var isessionHeaderToAdd = _GetAuthHeader("SETUP");
            ret = _InsertToRtspRequest(ret, isessionHeaderToAdd);
        }
        if (!string.IsNullOrEmpty(RtspSessionInfo._sSessionID))
        {
            var isessionHeaderToAdd = string.Format("Session: {0}", RtspSessionInfo._sSessionID);
            ret = _InsertToRtspRequest(ret, isessionHeaderToAdd);
        }

        return ret;
    }

    private static string _InsertToRtspRequest(string origRequest, string innerRequest)
    {
        if (origRequest == null || innerRequest == null)
            return origRequest;

        // New headers go just before the first blank line, so they become the last header lines. A
        // request without a blank line, or one that starts with it, is left unchanged, as is any
        // null input.
        var posResult = origRequest.IndexOf("\r\n\r\n", StringComparison.InvariantCulture);
        if (posResult > 0)
        {
            origRequest = origRequest.Insert(posResult, "\r\n" + innerRequest);
        }

        return origRequest;
    }
}
