/*
 * Connects to a camera through an AuthenticatedRtspClientBase and turns its callbacks into frames.
 * Video bytes are fed to the inherited MJPEG emitter, and each audio payload is wrapped in a sound
 * frame chosen by the audio track's encoding name. ResetSessionState must run before
 * SubscribeClient, since it creates the client that SubscribeClient registers with and that the
 * audio handler reads the track description from. ReleaseClient disconnects and drops that client.
 */
using System;
using System.Text;
using Gardalor.Frames.Video;
using MideDor.DevCon.CNB.Basic.RTP;
using MideDor.DevCon.CNB.Basic.RTP.Core;
using Basic.Deprecated;
using Gardalor.Frames;
using Gardalor.RealTimeFrameProviding;

public abstract class RtspAudioSource : MjpegFrameSource
{
  protected bool isFirstStartPlain;
  protected CameraStreamSession client;
  protected bool isVideoEnabled = true;
  protected bool isAudioEnabled = true;
  protected bool isHttpAllowedPlain = true;
  protected bool isKeepAliveOnPlain = true;
  /// <summary>
  /// Built with RawG711UFrame granularity and shared by both G711 branches of OnSoundPayload.
  /// </summary>
  protected G711Decoder g711CodecPlain = new G711Decoder(Gardalor.Frames.Sound.RawG711UFrame.Granularity());
  public RtspAudioSource(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
  {
  }

  protected override bool ResetSessionState()
  {
    RtspStreamType streamType = RtspStreamType.None;
    if (conParams.IsSoundOn)
    {
      streamType = RtspStreamType.VideoAndAudio;
    }
    else
    {
      streamType = RtspStreamType.VideoOnly;
    }
    // The base reset runs first, so fresh ids are in place before the new client connects;
    // Connect's result is returned as the method's result.
    base.ResetSessionState();
    client = new AuthenticatedRtspClientBase(conParams.Login, conParams.Password, streamType, Host, Port, Path, conParams.IsNarrow, isAudioEnabled, isFirstStartPlain, isVideoEnabled, isKeepAliveOnPlain, isHttpAllowedPlain, conParams.IsIpv6Enabled);
    return client.Connect();
  }

  protected override void ReleaseClient()
  {
    try
    {
      if (client != null)
      {
        client.Disconnect();
        client = null;          
      }
    }
    catch (Exception)
    {
      // The reference is cleared even when Disconnect throws, so a later call does not disconnect
      // the same client again; the exception still reaches the caller.
      client = null;
      throw;
    }
  }

  protected override void SubscribeClient()
  {
    client.Subscribe(OnVideoData, OnSoundPayload, OnRawSoundPayload);
  }

  protected virtual void OnVideoData(byte[] b, bool c)
  {
    if ((b == null) || (b.Length == 0))
    {
      return;
    }
    frameEmitter.Write(b, 0, b.Length);      
  }

  protected virtual void OnSoundPayload(byte[] b, bool c)
  {
    if ((b == null) || (b.Length == 0))
    {
      return;
    }
    // The description starts with a 4-byte length in machine byte order, then that many UTF-8
    // bytes of encoding name, then a parameter string; for a 30-byte description with length 5,
    // the name is bytes 4 to 8 and the parameters are the last 21 bytes.
    int len = BitConverter.ToInt32(client.AudioTrack.Description, 0);
    string str = Encoding.UTF8.GetString(client.AudioTrack.Description, sizeof(int), len).Trim();
    Gardalor.Frames.Sound.RawSoundFrame soundFrame = null;
    // Names compare ignoring case; a name matching no branch leaves soundFrame null, so the
    // payload is dropped.
    if (String.Compare(str, EncodingFormats.RTP_AAC.ToString(), true) == 0)
    {
      string str2 = Encoding.UTF8.GetString(client.AudioTrack.Description, sizeof(int) + len, client.AudioTrack.Description.Length - sizeof(int) - len);
      // config is parsed as hex, so "1210" gives 4624; a value that is not a valid integer here or
      // in the next three keys makes Int32.Parse throw.
      int configurationDescriptor = Int32.Parse(ConfigParser.ExtractValue(str2, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
      int sizeLength = Int32.Parse(ConfigParser.ExtractValue(str2, "SizeLength", new char[] { '=' }, new char[] { ';' }));
      int indexLength = Int32.Parse(ConfigParser.ExtractValue(str2, "IndexLength", new char[] { '=' }, new char[] { ';' }));
      int indexDeltaLength = Int32.Parse(ConfigParser.ExtractValue(str2, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
      int streamMuxConfig = 0;
      // bitrate is optional: if it fails to parse, TryParse leaves 0.
      Int32.TryParse(ConfigParser.ExtractValue(str2, "bitrate", new char[] { '=' }, new char[] { ';' }), out streamMuxConfig);
      soundFrame = new Gardalor.Frames.Sound.RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(b), configurationDescriptor, indexDeltaLength, indexLength, sizeLength, streamMuxConfig);
    }
    else if (String.Compare(str, EncodingFormats.RTP_G711A.ToString(), true) == 0)
    {
      byte[] bytes = g711CodecPlain.Decode(b);
      if (bytes == null)
      {
        return;
      }
      soundFrame = new Gardalor.Frames.Sound.RawG711AFrame(ReferencedBytes.CreateReferencedBytesFrom(bytes));
    }
    else if (String.Compare(str, EncodingFormats.RTP_G711U.ToString(), true) == 0)
    {
      byte[] bytes = g711CodecPlain.Decode(b);
      if (bytes == null)
      {
        return;
      }
      soundFrame = new Gardalor.Frames.Sound.RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(bytes));
    }
    else if (String.Compare(str, EncodingFormats.RTP_G726_16.ToString(), true) == 0)
    {
      string str2 = Encoding.UTF8.GetString(client.AudioTrack.Description, sizeof(int) + len, client.AudioTrack.Description.Length - sizeof(int) - len);
      // The whole parameter text must be an integer and is multiplied by 1000, so "16" becomes
      // 16000.
      soundFrame = new Gardalor.Frames.Sound.RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), Int32.Parse(str2) * 1000, Gardalor.Frames.Sound.GBitOrder.BigEndian);
    }
    else if (String.Compare(str, EncodingFormats.RTP_GSMAMR.ToString(), true) == 0)
    {
      soundFrame = new Gardalor.Frames.Sound.RawGSMAMRFrame(ReferencedBytes.CreateReferencedBytesFrom(b));
    }
    if (soundFrame == null)
    {
      return;
    }
    PrepareFrame(soundFrame);
    RaiseSoundFrame(soundFrame);
  }

  protected virtual void OnRawSoundPayload(byte[] b)
  {
    if ((b != null) && (b.Length > 0))
    {
    }
  }
}
