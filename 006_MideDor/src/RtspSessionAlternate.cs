/*
 * Runs an RTSP client session over a TCP connection and keeps what it negotiates in an
 * RtspSession3 state object. Each Parse override runs the base class checks first, and only if
 * they pass does the state object parse the same text. StartStreaming then reads the negotiated
 * stream type and channel numbers from that state, builds one receive channel per media kind, and
 * runs an interleaved reader on the connection stream within the same call.
 */
using System;
using System.Collections.Generic;
using MideDor.DevCon.Compro.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using System.Threading;

public class RtspSessionAlternate : TcpRtspClient2
{
    public RtspSessionAlternate(string userName, string password, RtspStreamType streamType, string host, int port, string resource, bool needSubscribeOnMessages, bool needReconnectAfterVideoLost, bool needReconnectIfTorn, bool needGetTimecode, bool needSendUserAgent, bool needShowLogs)
        : base(userName, password, streamType, host, port, resource, needSubscribeOnMessages, needShowLogs)
    {
        // The Parse overrides and StartStreaming all read and write this one instance.
        // StartStreaming casts it back to RtspSession3 to reach VideoConfigBytes.
        ConnectionState = new RtspSession3();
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
        // Adds no checks of its own, so the result is exactly the base result.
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


        // The SDP body is parsed into the shared state only after the base accepts it. A false
        // from either step fails DESCRIBE handling.
        return ConnectionState.ParseSdp(describeResponseBody, false);
    }



    protected override bool ParseVideoSetupResponse(string responseHeaders)
    {


        if (!base.ParseVideoSetupResponse(responseHeaders))//Вызов проверок в базовом классе
        {
            return false;
        }


        // The same header text is parsed into the shared state only when the base checks pass.
        return ConnectionState.ParseSetupResponse(responseHeaders, false);
    }



    protected override bool ParseAudioSetupResponse(string setupResponseBody)
    {



        if (!base.ParseAudioSetupResponse(setupResponseBody))//Вызов проверок в базовом классе
        {
            return false;
        }


        // Audio setup text goes through ParseTransport, not the ParseSetupResponse call used for
        // video.
        return ConnectionState.ParseTransport(setupResponseBody, false);
    }



    public override void StartStreaming(Action<byte[], bool> onReceiveVideoFrame, Action<byte[], bool> onReceiveAudioFrame, Action<byte[]> onReceiveMetadata, CancellationToken cancellationToken)
    {
        // Holds at most two entries, with video before audio.
        List<ReceiveChannel> channels = new List<ReceiveChannel>();


        // Uses the negotiated ActualStreamType, not the requested type.
        if (this.ConnectionState.ActualStreamType == RtspStreamType.VideoAndAudio || this.ConnectionState.ActualStreamType == RtspStreamType.VideoOnly)
        {

            // Convert.ToByte throws rather than truncating if a channel number falls outside 0 to
            // 255.
            ReceiveChannel videoChannel = new ReceiveChannel(Convert.ToByte(this.ConnectionState.RtpChannel), Convert.ToByte(this.ConnectionState.RtcpChannel),
                this.ConnectionState.VideoPayloadType, null, false, onReceiveVideoFrame, onReceiveMetadata);
            channels.Add(videoChannel);


            // Sends the stored configuration bytes, flagged true, before the reader starts, so the
            // consumer gets them ahead of any received frame. A null array, or one of 4 bytes or
            // fewer, is skipped; for example, a 4-byte array sends nothing.
            if (((RtspSession3)this.ConnectionState).VideoConfigBytes != null &&
                ((RtspSession3)this.ConnectionState).VideoConfigBytes.Length > 4)//Альтернативное извлечение SPS PPS
            {
                onReceiveVideoFrame(((RtspSession3)this.ConnectionState).VideoConfigBytes, true);
            }
        }


        if (this.ConnectionState.ActualStreamType == RtspStreamType.VideoAndAudio || this.ConnectionState.ActualStreamType == RtspStreamType.AudioOnly)
        {

            ReceiveChannel audioChannel = new ReceiveChannel(Convert.ToByte(this.ConnectionState.AudioRtpChannel), Convert.ToByte(this.ConnectionState.AudioRtcpChannel),
                this.ConnectionState.AudioPayloadType, null, false, onReceiveAudioFrame, onReceiveMetadata);
            channels.Add(audioChannel);

        }




        // An empty list means ActualStreamType is neither video nor audio. Nothing is read and an
        // ApplicationException is thrown.
        if (channels.Count > 0)
        {

            // The connection stream is passed twice and the state object is shared with the
            // reader. ReceivePackets runs inside this call, so StartStreaming returns only when it
            // does.
            RtspInterleavedReader5 reader = new RtspInterleavedReader5(this.Connection2.GetStream(), this.Connection2.GetStream(), channels, this.ConnectionState);
            reader.ReceivePackets(cancellationToken);

        }
        else
        {
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
        }

    }
}
