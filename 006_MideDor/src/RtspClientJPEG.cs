/*
 * Connects to an RTSP server and receives interleaved RTP media through a parser held in rtp_io.
 * The constructor configures that parser from its arguments. Each Check…Response override first
 * lets the base class validate a reply, and only then hands the same text to one parser method.
 * StartReceiving reads the negotiated stream type and channel values from rtp_io and builds one
 * RTPsocketInfo per media kind. It then sends the parser's SpsBytes and PpsBytes to the video
 * callback and runs a reader on the control socket's stream until ReadLoop returns.
 */
using Gardalor.Config;
using MideDor.DevCon.Obdalix.Basic.RTP.Core;
using System;
using System.Collections.Generic;
using System.Threading;

public class RtspClientJPEG : RtspTcpClient
{
    public RtspClientJPEG(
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
        // rtp_io is assigned here, after the base constructor has run, so the Check overrides and
        // StartReceiving work on this RtspMediaDescriptionParser instance; the as-cast in
        // StartReceiving depends on it.
        this.rtp_io = new RtspMediaDescriptionParser();
        // IsSdpValid starts false and MediaFlags starts at the zero value of StreamFlags; nothing
        // in this class sets either one later.
        this.rtp_io.IsSdpValid = false;
        this.rtp_io.SdpConnection = hostIP;
        this.rtp_io.SdpSessionName = sessionName;
        this.rtp_io.IsKeepAliveEnabled = keepAlive;
        this.rtp_io.IsConfigEnabled = configEnabled;
        this.rtp_io.IsAudioEnabled = audioEnabled;
        this.rtp_io.StreamType = rtspStreamType;
        this.rtp_io.IsMulticast = multicast;
        this.rtp_io.MediaFlags = default(StreamFlags);
        this.rtp_io.FirstBlueLine = firstBlueLine;
        this.rtp_io.ContentBase3 = string.Format("rtsp://{0}:{1}{2}", (object)serverAddress, (object)port, (object)this.uriSource);
    }

    protected override bool CheckOptionsResponse(string buffer)
    {
        // Adds no check of its own, so the result is exactly the base class result.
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
        // The DESCRIBE reply reaches the parser only when the base check passed; a false from
        // either one fails the step.
        return this.rtp_io.ParseDescription(buffer, false);
    }

    protected override bool CheckSetupVideoResponse(string buffer)
    {
        if (!base.CheckSetupVideoResponse(buffer))
        {
            return false;
        }
        // Same short-circuit: a SETUP reply rejected by the base is never passed to
        // ParseSessionHeader.
        return this.rtp_io.ParseSessionHeader(buffer, false);
    }

    protected override bool CheckSetupAudioResponse(string buffer)
    {
        if (!base.CheckSetupAudioResponse(buffer))
        {
            return false;
        }
        // Reaches ParseTransportPorts only when the base audio check returned true.
        return this.rtp_io.ParseTransportPorts(buffer, false);
    }

    protected override bool CheckSetupMetadataResponse(string buffer)
    {
        if (!base.CheckSetupMetadataResponse(buffer))
        {
            return false;
        }
        // Reaches ParseInterleavedChannels only when the base metadata check returned true.
        return this.rtp_io.ParseInterleavedChannels(buffer, false);
    }

    public override void StartReceiving(
      Action<byte[], bool> actionVideo,
      Action<byte[], bool> actionAudio,
      Action<byte[], bool> actionMetadata,
      Action<byte[]> actionTextdata,
      CancellationToken Stop)
    {
        // Entries are added in the order video, audio, metadata; a stream type that matches
        // several branches gets one entry per branch.
        var rtpsocketInfoList = new List<RTPsocketInfo>();
        // if stream include video
        if (this.rtp_io.ResultStreamType2 == RtspStreamType.VideoAndAudio
            || this.rtp_io.ResultStreamType2 == RtspStreamType.VideoOnly
            || this.rtp_io.ResultStreamType2 == RtspStreamType.VideoaAndAudioAndMetadata
            || this.rtp_io.ResultStreamType2 == RtspStreamType.VideoAndMetadata)
        {
            // Convert.ToByte throws if a channel value cannot become a byte (e.g. 256), which ends
            // StartReceiving before any reading begins; only the video entry gets frame start
            // bytes, while audio and metadata pass null.
            var rtPsocketInfo1 = new RTPsocketInfo(Convert.ToByte(this.rtp_io.InterleavedFirst), Convert.ToByte(this.rtp_io.InterleavedSecond), this.rtp_io.VideoPayloadType2, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.Alf1080pH264), false, actionVideo, actionTextdata);
            rtpsocketInfoList.Add(rtPsocketInfo1);
            var descriptionParser = this.rtp_io as RtspMediaDescriptionParser;
            // SpsBytes and PpsBytes go to actionVideo with true before the reader starts, so the
            // consumer gets them ahead of any received data; if rtp_io held another type, the cast
            // would yield null and this access would throw.
            actionVideo(descriptionParser.SpsBytes, true);
            actionVideo(descriptionParser.PpsBytes, true);
        }
        // if stream include audio
        if (this.rtp_io.ResultStreamType2 == RtspStreamType.VideoAndAudio || this.rtp_io.ResultStreamType2 == RtspStreamType.AudioOnly
            || this.rtp_io.ResultStreamType2 == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            var rtPsocketInfo1 = new RTPsocketInfo(Convert.ToByte(this.rtp_io.ChannelStartA), Convert.ToByte(this.rtp_io.ChannelEndA), this.rtp_io.AudioPayloadType2, (byte[])null, false, actionAudio, actionTextdata);
            rtpsocketInfoList.Add(rtPsocketInfo1);
        }
        // if stream include metadata
        if (this.rtp_io.ResultStreamType2 == RtspStreamType.VideoaAndAudioAndMetadata
            || this.rtp_io.ResultStreamType2 == RtspStreamType.VideoAndMetadata)
        {
            var rtPsocketInfo1 = new RTPsocketInfo(Convert.ToByte(this.rtp_io.ChannelStartB), Convert.ToByte(this.rtp_io.ChannelEndB), this.rtp_io.MetadataPayloadType, (byte[])null, false, actionMetadata, actionTextdata);
            rtpsocketInfoList.Add(rtPsocketInfo1);
        }
        // The list is empty only when ResultStreamType2 matches none of the five values tested
        // above.
        if (rtpsocketInfoList.Count <= 0)
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
        // Both stream arguments are the same control-socket stream, so media is read from the RTSP
        // TCP connection itself; the call returns only when ReadLoop does, with Stop passed
        // through.
        var rtpMainReceive = new RtspInterleavedReader2(this.ControlSocket.GetStream(), this.ControlSocket.GetStream(), rtpsocketInfoList, this.rtp_io);
        rtpMainReceive.ReadLoop(Stop);
    }
}
