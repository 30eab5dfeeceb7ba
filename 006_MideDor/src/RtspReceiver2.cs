/*
 * Sets up an RTSP session over the base TCP client and then reads interleaved RTP media from the
 * control connection, using an RtspSdpParser4 kept in rtp_io. The overrides let the base class
 * judge each OPTIONS, DESCRIBE and SETUP reply first, and then pass the same text to one parser
 * method. StartReceiving maps the negotiated stream type to a list of per-media channel entries,
 * each with its own callback, and blocks in a reader loop until ReadLoop returns.
 */
using Gardalor.Config;
using MideDor.DevCon.Obdalix.Basic.RTP.Core;
using System;
using System.Collections.Generic;
using System.Threading;

public class RtspReceiver2 : RtspTcpClient
{
    public RtspReceiver2(
      string hostIP,
      string sessionName,
      RtspStreamType rtspStreamType,
      string serverAddress,
      int port,
      string password,
      bool setGetCoefficients,
      bool keepAlive,
      bool multicast,
      bool audioEnabled,
      bool firstBlueLine,
      bool configEnabled,
      bool pixel11Bit)
      : base(hostIP, sessionName, rtspStreamType, serverAddress, port, password, setGetCoefficients, pixel11Bit)
    {
        // The parser is set after the base constructor has finished, so uriSource is already
        // available for ContentBase3 below.
        this.rtp_io = new RtspSdpParser4();
        this.rtp_io.IsSdpValid = false;
        this.rtp_io.SdpConnection = hostIP;
        this.rtp_io.SdpSessionName = sessionName;
        this.rtp_io.IsKeepAliveEnabled = keepAlive;
        this.rtp_io.IsAudioEnabled = audioEnabled;
        this.rtp_io.IsConfigEnabled = configEnabled;
        this.rtp_io.StreamType = rtspStreamType;
        this.rtp_io.IsMulticast = multicast;
        this.rtp_io.MediaFlags = default(StreamFlags);
        this.rtp_io.FirstBlueLine = firstBlueLine;
        this.rtp_io.ContentBase3 = string.Format("rtsp://{0}:{1}{2}", (object)serverAddress, (object)port, (object)this.uriSource);
    }

    protected override bool CheckOptionsResponse(string buffer)
    {
        // Returns exactly what the base check returns; no extra validation is done here.
        if (!base.CheckOptionsResponse(buffer))
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    protected override bool CheckDescribeResponse(string buffer)
    {
        if (!base.CheckDescribeResponse(buffer))
        {
            return false;
        }
        // The DESCRIBE text is parsed only after the base accepted it; both must return true.
        return this.rtp_io.ParseDescription(buffer, false);
    }

    protected override bool CheckSetupVideoResponse(string buffer)
    {
        if (!base.CheckSetupVideoResponse(buffer))
        {
            return false;
        }
        // A rejected video SETUP reply never reaches ParseSessionHeader.
        return this.rtp_io.ParseSessionHeader(buffer, false);
    }

    protected override bool CheckSetupAudioResponse(string buffer)
    {
        if (!base.CheckSetupAudioResponse(buffer))
        {
            return false;
        }
        // Runs ParseTransportPorts only when the base audio check succeeded.
        return this.rtp_io.ParseTransportPorts(buffer, false);
    }

    protected override bool CheckSetupMetadataResponse(string buffer)
    {
        if (!base.CheckSetupMetadataResponse(buffer))
        {
            return false;
        }
        // Runs ParseInterleavedChannels only when the base metadata check succeeded.
        return this.rtp_io.ParseInterleavedChannels(buffer, false);
    }

    public override void StartReceiving(
      Action<byte[], bool> actionVideo,
      Action<byte[], bool> actionAudio,
      Action<byte[], bool> actionMetadata,
      Action<byte[]> actionTextdata,
      CancellationToken Stop)
    {
        var socketInfos = new List<RTPsocketInfo>();
        // Read once into a local so that all three branches test the same value.
        var streamType = this.rtp_io.ResultStreamType2;
        // if stream include video
        if (streamType == RtspStreamType.VideoAndAudio
            || streamType == RtspStreamType.VideoOnly
            || streamType == RtspStreamType.VideoaAndAudioAndMetadata
            || streamType == RtspStreamType.VideoAndMetadata)
        {
            // Video is added for four stream types and uses the channel pair
            // InterleavedFirst/InterleavedSecond; Convert.ToByte throws if either value cannot fit
            // in a byte, which stops setup before reading.
            socketInfos.Add(new RTPsocketInfo(
                Convert.ToByte(this.rtp_io.InterleavedFirst),
                Convert.ToByte(this.rtp_io.InterleavedSecond),
                this.rtp_io.VideoPayloadType2,
                FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.Alf1080pH264),
                false, actionVideo, actionTextdata));
        }
        // if stream include audio
        if (streamType == RtspStreamType.VideoAndAudio || streamType == RtspStreamType.AudioOnly
            || streamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            // Audio is added for VideoAndAudio, AudioOnly and the three-stream type.
            socketInfos.Add(new RTPsocketInfo(
                Convert.ToByte(this.rtp_io.ChannelStartA),
                Convert.ToByte(this.rtp_io.ChannelEndA),
                this.rtp_io.AudioPayloadType2,
                (byte[])null, false, actionAudio, actionTextdata));
        }
        // if stream include metadata
        if (streamType == RtspStreamType.VideoaAndAudioAndMetadata
            || streamType == RtspStreamType.VideoAndMetadata)
        {
            // Metadata uses the ChannelStartB/ChannelEndB pair; for VideoaAndAudioAndMetadata,
            // this is the third entry, after video and audio.
            socketInfos.Add(new RTPsocketInfo(
                Convert.ToByte(this.rtp_io.ChannelStartB),
                Convert.ToByte(this.rtp_io.ChannelEndB),
                this.rtp_io.MetadataPayloadType,
                (byte[])null, false, actionMetadata, actionTextdata));
        }
        // Fires when the stream type matches no branch, so the reader is never started without a
        // channel.
        if (socketInfos.Count <= 0)
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
        // The same control-socket stream is passed as both stream arguments, so media is read
        // interleaved on the RTSP TCP connection; Stop is handed to ReadLoop, and this method
        // returns when the loop does.
        var reader = new RtspInterleavedReader2(this.ControlSocket.GetStream(), this.ControlSocket.GetStream(), socketInfos, this.rtp_io);
        reader.ReadLoop(Stop);
    }
}
