/*
 * Runs an RTSP client session over TCP, using an H264SdpParser as its state object. Each Parse
 * override runs the base class checks before letting that parser read the same response text.
 * StartStreaming reads the negotiated stream type and channels from the parser and builds the
 * receive channels. For video it passes H264 frame start bytes and first sends the parsed SPS and
 * PPS to the video callback. It then runs an interleaved reader on the connection stream within
 * the same call.
 */
using System;
using System.Collections.Generic;
using MideDor.DevCon.Compro.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using System.Threading;

public class RtspSessionPrimary : TcpRtspClient2
{
    public RtspSessionPrimary(string userName, string password, RtspStreamType streamType, string host, int port, string resource, bool needSubscribeOnMessages, bool needReconnectAfterVideoLost, bool needReconnectIfTorn, bool needGetTimecode, bool needSendUserAgent, bool needShowLogs)
        : base(userName, password, streamType, host, port, resource, needSubscribeOnMessages, needShowLogs)
    {
        // This parser is the single state shared by the Parse overrides, StartStreaming and the
        // reader. StartStreaming casts it back to H264SdpParser to reach SpsNalUnits and
        // PpsNalUnits.
        ConnectionState = new H264SdpParser();
        ConnectionState.IsEncrypted = false;
        ConnectionState.ServerName = userName;
        ConnectionState.ContentType = password;
        ConnectionState.IsPaused = needReconnectAfterVideoLost;
        ConnectionState.IsVideoEnabled = needGetTimecode;
        ConnectionState.RequestedStreamType = streamType;
        ConnectionState.IsAuthenticated = needReconnectIfTorn;
        ConnectionState.NeedSendUserAgent = needSendUserAgent;


        ConnectionState.ContentBase = string.Format("rtsp://{0}:{1}{2}", host, port, this.UrlSuffix);

    }

    protected override bool ParseOptionsResponse(string responseDescription)
    {
        // Only the base checks apply, so the base result is returned unchanged.
        if(!base.ParseOptionsResponse(responseDescription))//Вызов проверок в базовом классе
        {
            return false;
        }

        return true;
    }
    protected override bool ParseDescribeResponse(string describeResponseBody)
    {



        if (!base.ParseDescribeResponse(describeResponseBody))//Вызов проверок в базовом классе
        {
            return false;
        }


        // The SDP is parsed only after the base accepts the response, and a false from either step
        // fails DESCRIBE.
        return ConnectionState.ParseSdp(describeResponseBody, false);
    }
    protected override bool ParseVideoSetupResponse(string responseHeaders)
    {


        if (!base.ParseVideoSetupResponse(responseHeaders))//Вызов проверок в базовом классе
        {
            return false;
        }


        // The headers reach the shared parser only after the base checks succeed.
        return ConnectionState.ParseSetupResponse(responseHeaders,false);
    }

    

    protected override bool ParseAudioSetupResponse(string setupResponseBody)
    {



        if (!base.ParseAudioSetupResponse(setupResponseBody))//Вызов проверок в базовом классе
        {
            return false;
        }


        // Audio setup text is handled by ParseTransport, not by ParseSetupResponse as video is.
        return ConnectionState.ParseTransport(setupResponseBody,false);
    }




    public override void StartStreaming(Action<byte[], bool> onReceiveVideoFrame, Action<byte[], bool> onReceiveAudioFrame, Action<byte[]> onReceiveMetadata, CancellationToken cancellationToken)
    {
        List<ReceiveChannel> channels = new List<ReceiveChannel>();


        // Uses the negotiated ActualStreamType rather than the requested one.
        if (this.ConnectionState.ActualStreamType == RtspStreamType.VideoAndAudio || this.ConnectionState.ActualStreamType == RtspStreamType.VideoOnly)
        {

            // Convert.ToByte throws if a channel number is outside 0 to 255. The video channel
            // gets H264 frame start bytes, while the audio channel gets null.
            ReceiveChannel videoChannel = new ReceiveChannel(Convert.ToByte(this.ConnectionState.RtpChannel), Convert.ToByte(this.ConnectionState.RtcpChannel),
                this.ConnectionState.VideoPayloadType, FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264), false, onReceiveVideoFrame, onReceiveMetadata);
            channels.Add(videoChannel);

            // SPS goes before PPS and both are flagged true. They are sent before the reader
            // starts, so the consumer has them ahead of any received video frame. They are sent
            // without the null or length check used for configuration bytes elsewhere.
            onReceiveVideoFrame(((H264SdpParser)this.ConnectionState).SpsNalUnits, true);
            onReceiveVideoFrame(((H264SdpParser)this.ConnectionState).PpsNalUnits, true);

        }


        if (this.ConnectionState.ActualStreamType == RtspStreamType.VideoAndAudio || this.ConnectionState.ActualStreamType == RtspStreamType.AudioOnly)
        {

            ReceiveChannel audioChannel = new ReceiveChannel(Convert.ToByte(this.ConnectionState.AudioRtpChannel), Convert.ToByte(this.ConnectionState.AudioRtcpChannel),
                this.ConnectionState.AudioPayloadType, null, false, onReceiveAudioFrame, onReceiveMetadata);
            channels.Add(audioChannel);

        }




        // The list is empty only when ActualStreamType is neither video nor audio. That case
        // throws instead of starting a reader.
        if (channels.Count > 0)
        {

            // The connection stream serves as both arguments and the reader shares the parser.
            // ReceivePackets runs in this call, so StartStreaming returns only when it does.
            RtspInterleavedReader5 reader = new RtspInterleavedReader5(this.Connection2.GetStream(), this.Connection2.GetStream(), channels, this.ConnectionState);
             reader.ReceivePackets(cancellationToken);

        }
        else
        {
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
        }

    }
}
