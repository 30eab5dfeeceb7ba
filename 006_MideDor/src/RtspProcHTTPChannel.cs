/*
 * RTSP client that, once the session is set up, reads interleaved RTP packets from its TCP stream
 * and routes them to a video callback and an audio callback. StartReceiving builds one record per
 * track in the actual stream type, keyed by the channel pair and payload type from StreamState2.
 * It sends the SPS and PPS to the video callback before reading.
 */
using System;
using System.Collections.Generic;
using Gardalor.Config;
using MideDor.DevCon.Ganz.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public class RtspProcHTTPChannel : RtspVideoAndAudioClient
{
  public RtspProcHTTPChannel(
    string Login,
    string Password,
    RtspStreamType rstType,
    string adr,
    int prt,
    string rspath,
    bool isNarrow,
    bool isIpv6enabled)
    : base(Login, Password, rstType, adr, prt, rspath, isNarrow, isIpv6enabled)
  {
  }

  public void StartReceiving(Action<byte[], bool> V, Action<byte[], bool> A, Action<byte[]> onRawPacket, bool isInterLeavedMode)
  {
    List<PendingFrameRecord> rtpRequestList = new List<PendingFrameRecord>();
    // Enum value 0 is accepted as a video stream as well.
    if (this.StreamState2.ActualStreamType == RtspStreamType.VideoAndAudio || (int) this.StreamState2.ActualStreamType == 0)
    {
      // Convert.ToByte throws OverflowException for channel numbers above 255. Video records carry
      // the H.264 start code; audio records carry none.
      PendingFrameRecord streamBoard = new PendingFrameRecord(Convert.ToByte(this.StreamState2.ChannelFirst), Convert.ToByte(this.StreamState2.ChannelSecond), this.StreamState2.VideoPayloadType, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264), false, V);
      rtpRequestList.Add(streamBoard);
      // The parameter sets go to the callback with true before any packet is read.
      V(((object) this.StreamState2 as H264SdpTrackParser).spsBytes, true);
      V(((object) this.StreamState2 as H264SdpTrackParser).ppsBytes, true);
    }
    if (this.StreamState2.ActualStreamType == RtspStreamType.VideoAndAudio || this.StreamState2.ActualStreamType == RtspStreamType.AudioOnly)
    {
      PendingFrameRecord streamBoard = new PendingFrameRecord(Convert.ToByte(this.StreamState2.SecondChannelFirst), Convert.ToByte(this.StreamState2.SecondChannelSecond), this.StreamState2.AudioPayloadType, (byte[]) null, false, A);
      rtpRequestList.Add(streamBoard);
    }
    // With no track selected there is nothing to read, so an ApplicationException is thrown.
    if (rtpRequestList.Count > 0)
    {
      InterleavedStreamReader streamReader = new InterleavedStreamReader(this.tcpClient.GetStream(), rtpRequestList, onRawPacket, isInterLeavedMode);
      streamReader.ReadInterleavedPackets();
    }
    else
      throw new ApplicationException("Не удалось запустить прием данных по RTSP");
  }
}
