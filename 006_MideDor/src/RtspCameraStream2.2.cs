/*
 * Configures an RTSP camera session and runs interleaved RTP reception for it. The constructor
 * fills the shared State, an SdpParser, with the connection options and builds the request address
 * from address, port and StreamPath. Each response-parsing override first requires the base parser
 * to succeed and only then calls a State method, so both must return true. ReceiveMedia builds one
 * StreamSettings entry per media kind implied by SecondaryStreamType. It then blocks in an
 * InterleavedRtpReceiver over the TCP connection's stream, or throws when no media kind applies.
 */
using Gardalor.Config;
using MideDor.DevCon.GallaDor.Basic.RTP.Core;
using System;
using System.Collections.Generic;
using System.Threading;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
public class RtspCameraStream2 : InterleavedRtspSession
{
  public RtspCameraStream2(string manufacturer, string firmwareVersion, NetworkStreamType streamType, string address, int port, string path, bool useTcp, bool useRtcp, bool isRealTimeMode, bool useUdp, bool useInterleaved, bool useSecureChannel, bool useDigest) :
    base(manufacturer, firmwareVersion, streamType, address, port, path, useTcp, useRtcp, isRealTimeMode, useUdp, useInterleaved, useSecureChannel, useDigest)
  {
    this.State = new SdpParser();
    this.State.IsAuthenticated = false;
    this.State.Manufacturer = manufacturer;
    this.State.FirmwareVersion = firmwareVersion;
    this.State.UseRtcp = useRtcp;
    this.State.UseSecureChannel = useSecureChannel;
    this.State.UseUdp = useUdp;
    this.State.PrimaryStreamType = streamType;
    this.State.IsRealTimeMode = isRealTimeMode;
    this.State.Context = default(ProcessingState);
    this.State.UseInterleaved = useInterleaved;
    // Joins address, port and StreamPath into an rtsp address with a colon before the port. The
    // path is appended as is, so it must carry its own leading slash.
    this.State.ServerVersion = string.Format("rtsp://{0}:{1}{2}", address, port, base.StreamPath);
  }
  protected override bool ParseOptionsResponse(string response)
  {
    // Returns the base result unchanged.
    return base.ParseOptionsResponse(response) && true;
  }
  protected override bool ParseDescribeResponse(string response)
  {
    // Short-circuit evaluation means the State call runs only after the base parse succeeds. The
    // same holds for each override below.
    return base.ParseDescribeResponse(response) && this.State.CheckCredentials(response, false);
  }
  protected override bool ParseSetupVideoResponse(string response)
  {
    return base.ParseSetupVideoResponse(response) && this.State.SendRequest(response, false);
  }
  protected override bool ParseSetupAudioResponse(string response)
  {
    return base.ParseSetupAudioResponse(response) && this.State.ReadResponse(response, false);
  }
  protected override bool ParseSetupMetadataResponse(string response)
  {
    return base.ParseSetupMetadataResponse(response) && this.State.Reconnect(response, false);
  }
  public override void ReceiveMedia(Action<byte[], bool> videoHandler, Action<byte[], bool> audioHandler, Action<byte[], bool> metadataHandler, Action<byte[]> rawDataHandler, CancellationToken cancellationToken)
  {
    List<StreamSettings> list = new List<StreamSettings>();
    // Video is set up for every stream type that includes video.
    if (this.State.SecondaryStreamType == NetworkStreamType.VideoAndAudio || this.State.SecondaryStreamType == NetworkStreamType.VideoOnly || this.State.SecondaryStreamType == NetworkStreamType.VideoaAndAudioAndMetadata || this.State.SecondaryStreamType == NetworkStreamType.VideoAndMetadata)
    {
      // int.Parse throws FormatException when these State strings are not integers, ending
      // ReceiveMedia before any reception starts.
      StreamSettings videoSettings = new StreamSettings(int.Parse(this.State.Host), int.Parse(this.State.UserName), this.State.VideoPayloadType, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.Gardalor), false, videoHandler, rawDataHandler);
      list.Add(videoSettings);
      // Both the video and the audio config bytes go to videoHandler with the flag true, before
      // any RTP packet is read.
      videoHandler.Invoke((this.State as SdpParser).VideoConfigBytes, true);
      videoHandler.Invoke((this.State as SdpParser).AudioConfigBytes, true);
    }
    // Audio is set up for the three types that include audio.
    if (this.State.SecondaryStreamType == NetworkStreamType.VideoAndAudio || this.State.SecondaryStreamType == NetworkStreamType.AudioOnly || this.State.SecondaryStreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
    {
      StreamSettings audioSettings = new StreamSettings(int.Parse(this.State.Cookie), int.Parse(this.State.Nonce), this.State.AudioPayloadType, null, false, audioHandler, rawDataHandler);
      list.Add(audioSettings);
    }
    // Metadata is set up only for the two types that include metadata.
    if (this.State.SecondaryStreamType == NetworkStreamType.VideoaAndAudioAndMetadata || this.State.SecondaryStreamType == NetworkStreamType.VideoAndMetadata)
    {
      StreamSettings metadataSettings = new StreamSettings(int.Parse(this.State.Realm), int.Parse(this.State.Vendor), this.State.MetadataPayloadType, null, false, metadataHandler, rawDataHandler);
      list.Add(metadataSettings);
    }
    if (list.Count > 0)
    {
      // The same TCP stream carries both incoming RTP and outgoing RTCP writes, and State is
      // shared as the receiver's session. ReceiveLoop blocks here until it throws or returns.
      InterleavedRtpReceiver receiver = new InterleavedRtpReceiver(this.TcpConnection.GetStream(), this.TcpConnection.GetStream(), list, this.State);
      receiver.ReceiveLoop();
      return;
    }
    // Reached when SecondaryStreamType matches none of the checks above, leaving the list empty.
    throw new ApplicationException("Не удалось запустить прием данных по RTSP");
  }
}
