/*
 * Receives a camera stream over RTSP and turns it into video and audio frames for the base source.
 * StartClient builds an RtspStreamClient4 whose stream type follows the connection's sound
 * setting, then connects it. StartReceiving wires two assemblers to the base frame handlers and
 * gives this class's callbacks to the client. Video bytes go straight to the video assembler,
 * while each audio chunk is paired with a codec chosen from the session's AudioConfigBlob.
 * CloseClient releases the client.
 */
using System;
using System.Data;
using System.Net.Sockets;
using System.Resources;
using System.Security.Policy;
using System.Text;
using System.Threading;

using Gardalor;
using Gardalor.Config;

using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;

using Gardalor.RealTimeFrameProviding;

using Basic;
using Basic.Deprecated;

using MideDor.DevCon.CALLEVEL.Basic.RTP.Core;

/// <summary>
/// Источник кадров с камеры по RTSP.
/// </summary>
public abstract class RtspFrameProvider6 : MjpegStreamSource2
{
  protected RtspStreamClient4 rtspClient;
  
  private VideoFrameSource _VideoDataAssembler;
  
  private SoundFrameSource _SoundDataAssembler;

  protected bool soundEnabled = true;

  private readonly CameraSettings _Exceptions = new ChunkBuffer();

  public RtspFrameProvider6(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams)
  {
  }

  protected override bool StartClient(CancellationToken callback)
  {
    base.StartClient(callback);
    
    // The two branches differ only in the requested stream type.
    if (conParams.IsSoundOn)
    {
      rtspClient = new RtspStreamClient4(
        conParams.Login,
        conParams.Password,
        RtspStreamType.VideoAndAudio, 
        host, 
        port,
        m_RtspStreamName,
        conParams.IsNarrow,
        soundEnabled,
        conParams.IsIpv6Enabled
        );
    }
    else
    {
      rtspClient = new RtspStreamClient4(
        conParams.Login,
        conParams.Password,
        RtspStreamType.VideoOnly, 
        host,
        port,
        m_RtspStreamName,
        conParams.IsNarrow,
        soundEnabled,
        conParams.IsIpv6Enabled
        );
    }	
    // The result of base.StartClient is not used; success depends only on the media connection.
    return rtspClient.ConnectToMedia();
  }

  protected override void CloseClient()
  {
    // The client is cleared even when closing throws, and the exception is rethrown, so a later
    // start builds a new client.
    try
    {
      if (rtspClient != null)
      {
        rtspClient.CloseConnections();
        rtspClient = null;
      }
    }
    catch (Exception)
    {
      rtspClient = null;
      throw;
    }
  }

  protected override void StartReceiving(CancellationToken callback)
  {
    // Both assemblers must exist before the client starts, because the callbacks below write into
    // them.
    _VideoDataAssembler = new VideoFrameSource(ReferencedBytesFactory);
    _VideoDataAssembler.FrameReady += base.GetVideoFrame;
    _SoundDataAssembler = new SoundFrameSource(ReferencedBytesFactory);
    _SoundDataAssembler.FrameReady += base.GetAudioFrame;
    // The second delegate fills the client's audio slot, so audio payloads arrive in
    // OnMetadataReceived, and OnMiscDataReceived gets the remaining data.
    rtspClient.StartReceiving(
      OnVideoDataReceived, // Делегат
      OnMetadataReceived, // Делегат
      OnMiscDataReceived, // Делегат
      callback);
  }

  protected virtual void OnVideoDataReceived(byte[] data, bool endOfFrame )
  {
    // Null or empty chunks are dropped before reaching the assembler.
    if (data == null || data.Length == 0) 
      return;
    _VideoDataAssembler.ProcessVideoStreamBytes(data, endOfFrame, _Exceptions);
  } // OnVideoDataReceived

  protected virtual void OnMetadataReceived(byte[] data, bool endOfFrame)
  {
    if (data == null || data.Length == 0)
      return;

    // The blob starts with a 4-byte length, so anything shorter carries no audio format and the
    // chunk is dropped.
    if (rtspClient.Session.AudioConfigBlob == null || rtspClient.Session.AudioConfigBlob.Length < 4)
      return;

    int headerLength = BitConverter.ToInt32(rtspClient.Session.AudioConfigBlob, 0);
    // For a 20-byte blob with headerLength 8, bytes 4..11 hold the format name and bytes 12..19
    // hold its parameters.
    if (headerLength < 0 || headerLength > rtspClient.Session.AudioConfigBlob.Length - 4)
      return;

    // The format name is matched case-insensitively against the known formats below; an unmatched
    // name drops the chunk.
    var headerString = Encoding.UTF8.GetString(rtspClient.Session.AudioConfigBlob, 4, headerLength);

    if (string.Compare(headerString, EncodingFormats.jpeg_au.ToString(), true) == 0)
    {
      string headerSub = Encoding.UTF8.GetString(rtspClient.Session.AudioConfigBlob, 4+headerLength, rtspClient.Session.AudioConfigBlob.Length - 4 - headerLength);
      string configString = headerSub.GetFieldValue("config", new[] { '=' }, new[] { ';' });
      int SizeLength;
      int IndexLength;
      int IndexDeltaLength;
      // All three lengths must parse, or the chunk is dropped.
      if (!int.TryParse(headerSub.GetFieldValue("SizeLength", new[] { '=' }, new[] { ';' }), out SizeLength) ||
          !int.TryParse(headerSub.GetFieldValue("IndexLength", new[] { '=' }, new[] { ';' }), out IndexLength) ||
          !int.TryParse(headerSub.GetFieldValue("IndexDeltaLength", new[] { '=' }, new[] { ';' }), out IndexDeltaLength))
        return;
      int bitrate;
      // A missing or unparsable bitrate leaves it at 0 rather than rejecting the chunk.
      int.TryParse(headerSub.GetFieldValue("bitrate", new[] { '=' }, new[] { ';' }), out bitrate);

      _SoundDataAssembler.AddNewData(data, new AacConfig(configString, IndexDeltaLength, IndexLength, SizeLength, bitrate));
      return;
    }

    if (string.Compare(headerString, EncodingFormats.pcmu_8000_1.ToString(), true) == 0)
    {
      _SoundDataAssembler.AddNewData(data, new G711UCodec());
      return;
    }

    if (string.Compare(headerString, EncodingFormats.dvi4_8000_1.ToString(), true) == 0)
    {
      // The parameter text must be a plain integer; for example, "32" gives 32000 for the codec.
      var bitescString = Encoding.UTF8.GetString(rtspClient.Session.AudioConfigBlob, 4 + headerLength, rtspClient.Session.AudioConfigBlob.Length - 4 - headerLength);
      int bitesc;
      if (!int.TryParse(bitescString, out bitesc))
        return;
      var rawSoundFormat = new G726Codec(bitesc * 1000, GBitOrder.SmallByte, 8000);
      _SoundDataAssembler.AddNewData(data, rawSoundFormat);
      return;
    }

    if (string.Compare(headerString, EncodingFormats.g726_16_8000_1.ToString(), true) == 0)
    {
      _SoundDataAssembler.AddNewData(data, new AlternateAudioConfig());
    }
  } // OnMetadataReceived

  protected virtual void OnMiscDataReceived(byte[] meta)
  {
  } // OnMiscDataReceived
    

} // RtspFrameProvider6
