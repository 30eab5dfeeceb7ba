/*
 * Manages one RTSP session to a camera or recorder. OpenConnection pings the device, connects,
 * sends OPTIONS for the keep-alive and request stream types, builds the URI, and sends DESCRIBE.
 * StartReceiving then wires the socket stream to an interleaved reader and a message channel. Both
 * share asyncLock. Parsed frames go through a dispatcher to the video or audio callback.
 * Disconnect and SendAudioFrame rely on the reader that StartReceiving creates.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using System.Net.Sockets;

using Basic.Data;
using Basic.Protocols.RtspRtp.Rtsp;

using Gardalor;
using Gardalor.Frames.Sound;


public class RtspStreamConnection : RtspSessionBase {

    InterleavedStreamReader videoAudioStreamHandler;


    protected string urlPath;
    protected int channelIndex;

    private Action<Byte[], MediaFrameHeader> videoAction;
    private Action<Byte[], MediaFrameHeader> audioAction;

    readonly private Object asyncLock = new Object();

    public RtspStreamConnection( string urlPath, int channelIndex, RtspSessionOwner owner, ITcpClientFactory tcpClientFactory) :
           base(owner, tcpClientFactory) {

        this.urlPath = urlPath;
        this.channelIndex = channelIndex;
    }

    public override Boolean OpenConnection() {
        try {
            if (!PingCam())
                return false;

            if (!base.ConnectBase())
                return false;

            if (base.GetNetworkStreamType() == NetworkStreamType.Invalid) {
                return false;
            }

            // OPTIONS is sent only for these four stream types. Any other valid type goes straight
            // to DESCRIBE.
            if (base.GetNetworkStreamType() == NetworkStreamType.TcpWithKeepAlive ||
                base.GetNetworkStreamType() == NetworkStreamType.TcpWithRequest ||
                base.GetNetworkStreamType() == NetworkStreamType.UdpWithKeepAlive ||
                base.GetNetworkStreamType() == NetworkStreamType.UdpWithRequest) {

                if (!base.SendOptions()) {
                    return false;
                }
            }

            // The request URI has to be set before DESCRIBE, which is sent to it.
            FormUri();
            
            if (!SendDescribe())
                return false;

            return true;

        } catch (Exception exc) {
            Logger.MethodException( exc, "Failed to connect to RTSP");
            return false;

        }
    }


    /// <summary>
    /// With controlPort 554 and urlPath "/ch1", the URI ends in ":554/ch1" after the host.
    /// </summary>
    private void FormUri() {
        RtspRequest.MyUri = String.Format(
            "rtsp://{0}:{1}{2}",
            ipString, 
            controlPort, 
            urlPath);
    }


    /// <summary>
    /// The callbacks are stored before the sinks that call them are created, so no frame can reach
    /// a null action. ObjectDisposedException is ignored; any other exception is logged, and the
    /// method returns without receiving.
    /// </summary>
    public virtual void StartReceiving(Action<Byte[], MediaFrameHeader> videoAction, Action<Byte[], MediaFrameHeader> audioAction, CancellationToken token) {
        try {
            this.videoAction = videoAction;
            this.audioAction = audioAction;

            List<MediaSink> connectors = new List<MediaSink>();
            connectors.Add(new MediaSink(OnVideoFrame, Ltv_0840_MediaType.Video));

            connectors.Add(new MediaSink(OnAudioFrame, Ltv_0840_MediaType.Audio));
            NetworkStream networkStream = RtspSocket.GetStream();

            // The reader and the message channel share asyncLock with Disconnect, so teardown is
            // serialised with their use of the stream.
            videoAudioStreamHandler = new InterleavedStreamReader(networkStream, asyncLock);
            videoAudioStreamHandler.SendStartAfterWaiting();

            FrameDispatcher3 frameDispatcher = new FrameDispatcher3(connectors, channelIndex);

            IRtspTransport messageChannel = new RtspMessageChannel( networkStream,
                                                                    ParsePacket,
                                                                    frameDispatcher.Dispatch,

                                                                    InterleavedRtpPacket.shiftBegin,
                                                                    InterleavedRtpPacket.InterleavedPrefix,

                                                                    asyncLock,
                                                                    true
                                                                    );

            messageChannel.StartReceiving(token);


        } catch (ObjectDisposedException) {
            // Do nothing
        } catch (Exception ex) {
            Logger.MethodException(ex, @"67E82380-BF0E-4D13-B754-433BE457CD98");
        } 
    }

    /// <summary>
    /// The parsed prefix gives the payload length and end. The channel is fixed at DefaultChannel,
    /// so every interleaved packet is treated as belonging to one channel.
    /// </summary>
    private RtpPacketInfo ParsePacket(ByteDataChunk packetDataChunk) {
        InterleavedRtpPacket packet = new InterleavedRtpPacket( packetDataChunk.Buffer, packetDataChunk.BeginOffset);
        return new RtpPacketInfo(
            packet.dataChunk,
            InterleavedRtpPacket.shiftBegin,
            InterleavedRtpPacket.DefaultChannel,
            packet.payloadLength,
            packet.payloadEnd,
            0
            );
    }

    public override Boolean Disconnect() {
        try {
            // The base disconnect runs under asyncLock so that it does not overlap with the reader
            // or message channel holding the same lock.
            lock (asyncLock) {
                base.Disconnect();
            }

            // The reader is disposed and cleared after the socket is closed. Later SendAudioFrame
            // calls then find it null.
            if (videoAudioStreamHandler != null) {
                videoAudioStreamHandler.Dispose();
                videoAudioStreamHandler = null;
            }

            return true;
        } catch (Exception exc) {
            Logger.MethodException(exc, "F689069C-E814-4A79-A2E2-A9734B23477F");
            return false;
        }
    }

    private void OnVideoFrame(Byte[] item, MediaFrameHeader header) {
        videoAction(item, header);
    }

    private void OnAudioFrame(Byte[] item, MediaFrameHeader header) {
        audioAction(item, header);
    }


    /// <summary>
    /// This can be called only between StartReceiving and Disconnect, since the reader exists only
    /// in that window.
    /// </summary>
    public void SendAudioFrame(RawSoundFrame rawSoundFrame) {
        videoAudioStreamHandler.SendAudioFrame(rawSoundFrame);
    }
}
