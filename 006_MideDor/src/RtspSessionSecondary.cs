/*
 * Runs an RTSP client session over TCP, keeping negotiated details in a PlainSdpParser. Every
 * Parse override lets the base class check a response first and passes the text to the parser only
 * on success. StartStreaming builds receive channels from the negotiated stream type and channel
 * numbers, then runs an interleaved reader over the connection stream inside the same call. Unlike
 * the other two sessions, it sends no configuration frames before reading starts.
 */
using System;
using System.Collections.Generic;
using MideDor.DevCon.Compro.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using System.Threading;

public class RtspSessionSecondary : TcpRtspClient2
{
    public RtspSessionSecondary(string userName, string password, RtspStreamType streamType, string host, int port, string resource, bool needSubscribeOnMessages, bool needReconnectAfterVideoLost, bool needReconnectIfTorn, bool needGetTimecode, bool needSendUserAgent, bool needShowLogs)
        : base(userName, password, streamType, host, port, resource, needSubscribeOnMessages, needShowLogs)
    {
        // Shared by the Parse overrides, StartStreaming and the reader. StartStreaming reads it
        // only through the base type, so nothing specific to PlainSdpParser is used there.
        ConnectionState = new PlainSdpParser();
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
        // No checks are added beyond the base, so its result is returned unchanged.
        if (!base.ParseOptionsResponse(responseDescription))//Вызов проверок в базовом классе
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


        // Parsing happens only after the base accepts the response, and a false from either step
        // fails DESCRIBE.
        return ConnectionState.ParseSdp(describeResponseBody, false);
    }
    protected override bool ParseVideoSetupResponse(string responseHeaders)
    {


        if (!base.ParseVideoSetupResponse(responseHeaders))//Вызов проверок в базовом классе
        {
            return false;
        }


        // The parser sees the headers only when the base checks succeed.
        return ConnectionState.ParseSetupResponse(responseHeaders, false);
    }



    protected override bool ParseAudioSetupResponse(string setupResponseBody)
    {



        if (!base.ParseAudioSetupResponse(setupResponseBody))//Вызов проверок в базовом классе
        {
            return false;
        }


        // Audio setup text uses ParseTransport, whereas video setup uses ParseSetupResponse.
        return ConnectionState.ParseTransport(setupResponseBody, false);
    }




    public override void StartStreaming(Action<byte[], bool> onReceiveVideoFrame, Action<byte[], bool> onReceiveAudioFrame, Action<byte[]> onReceiveMetadata, CancellationToken cancellationToken)
    {
        List<ReceiveChannel> channels = new List<ReceiveChannel>();


        // Driven by the negotiated ActualStreamType, not the requested type.
        if (this.ConnectionState.ActualStreamType == RtspStreamType.VideoAndAudio || this.ConnectionState.ActualStreamType == RtspStreamType.VideoOnly)
        {

            // Convert.ToByte throws if a channel number lies outside 0 to 255. No start bytes are
            // given, and no frame is sent to the callback before reading.
            ReceiveChannel videoChannel = new ReceiveChannel(Convert.ToByte(this.ConnectionState.RtpChannel), Convert.ToByte(this.ConnectionState.RtcpChannel),
                this.ConnectionState.VideoPayloadType, null, false, onReceiveVideoFrame, onReceiveMetadata);
            channels.Add(videoChannel);
        }


        if (this.ConnectionState.ActualStreamType == RtspStreamType.VideoAndAudio || this.ConnectionState.ActualStreamType == RtspStreamType.AudioOnly)
        {

            // The audio channel shares the same metadata callback as the video channel.
            ReceiveChannel audioChannel = new ReceiveChannel(Convert.ToByte(this.ConnectionState.AudioRtpChannel), Convert.ToByte(this.ConnectionState.AudioRtcpChannel),
                this.ConnectionState.AudioPayloadType, null, false, onReceiveAudioFrame, onReceiveMetadata);
            channels.Add(audioChannel);

        }




        // An empty list means ActualStreamType is neither video nor audio, and an
        // ApplicationException follows.
        if (channels.Count > 0)
        {

            // The connection stream is passed as both arguments. ReceivePackets runs inside this
            // call, so StartStreaming returns only when it does.
            RtspInterleavedReader5 reader = new RtspInterleavedReader5(this.Connection2.GetStream(), this.Connection2.GetStream(), channels, this.ConnectionState);
            reader.ReceivePackets(cancellationToken);

        }
        else
        {
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
        }

    }
}
