/*
 * Connects to a camera by first trying an RtpOverHttpClient3 and, if its Connect returns false,
 * logging an error and retrying with an AuthenticatedRtspClientBase. Video bytes go to the
 * inherited MJPEG emitter, and audio payloads become AAC, G711U, G726 or GSMAMR sound frames
 * according to the audio track's encoding name. ResetSessionState must run before SubscribeClient,
 * which registers the three handlers on the client it creates. ReleaseClient disconnects whichever
 * client connected.
 */
using System;
using System.Text;
using Gardalor.Frames.Video;
using MideDor.DevCon.CNB.Basic.RTP;
using MideDor.DevCon.CNB.Basic.RTP.Core;
using Basic.Deprecated;
using Gardalor.Frames;
using Gardalor.RealTimeFrameProviding;

public abstract class RtspAudioVideoSource : MjpegFrameSource
{
  protected bool isFirstStart;
  protected CameraStreamSession client;
  protected bool isVideoEnabled = true;
  protected bool isAudioEnabled = true;
  protected bool isHttpAllowed = true;
  protected bool isKeepAliveOn = true;
  /// <summary>
  /// Used only by the RawG711UFrame branch of OnSoundData.
  /// </summary>
  protected G711Decoder g711Codec = new G711Decoder(Gardalor.Frames.Sound.RawG711UFrame.Granularity());    
  public RtspAudioVideoSource(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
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
    // Resetting the base first gives the session new ids before either client is created.
    base.ResetSessionState();      
    bool connection = false;
    client = new RtpOverHttpClient3(conParams.Login, conParams.Password, streamType, Host, Port, Path, conParams.IsNarrow, isAudioEnabled, isFirstStart, isVideoEnabled, isKeepAliveOn, isHttpAllowed, conParams.IsIpv6Enabled);
    connection = client.Connect();
    if (connection == false)
    {
      Logger.Error("Ошибка при подключении к камере по RTP over HTTP, сейчас будет выполнена попыка подключения по RTP over TCP.");
      ContentBase = string.Format("rtsp://{0}:{1}{2}", Host, Port, Path);
      client = new AuthenticatedRtspClientBase(conParams.Login, conParams.Password, streamType, Host, Port, Path, conParams.IsNarrow, isAudioEnabled, isFirstStart, isVideoEnabled, isKeepAliveOn, isHttpAllowed, conParams.IsIpv6Enabled);
      // The fallback's Connect result is returned as is, so false means both attempts failed.
      connection = client.Connect();
    }
    return connection;      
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
      // Clearing the reference before rethrowing keeps a failed Disconnect from being repeated on
      // the same client by a later call.
      client = null;
      throw;
    }
  }

  protected override void SubscribeClient()
  {
    client.Subscribe(OnVideoData, OnSoundData, OnRawSoundData);
  }

  protected virtual void OnVideoData(byte[] b, bool c)
  {
    if ((b == null) || (b.Length == 0))
    {
      return;
    }
    frameEmitter.Write(b, 0, b.Length);
  }

  protected virtual void OnSoundData(byte[] b, bool c)
  {
    if ((b == null) || (b.Length == 0))
    {
      return;
    }
    // The description holds a 4-byte length in machine byte order, that many UTF-8 bytes of
    // encoding name, then the parameter text, which is read as ASCII here; with 30 bytes and
    // length 5, the parameters are the last 21 bytes.
    int len = BitConverter.ToInt32(client.AudioTrack.Description, 0);
    string str = Encoding.UTF8.GetString(client.AudioTrack.Description, sizeof(int), len).Trim();
    Gardalor.Frames.Sound.RawSoundFrame soundFrame = null;
    // Case-insensitive match; a name matching no branch, including a G711A one, leaves soundFrame
    // null and the payload is dropped.
    if (String.Compare(str, EncodingFormats.RTP_AAC.ToString(), true) == 0)
    {
      string str2 = Encoding.ASCII.GetString(client.AudioTrack.Description, sizeof(int) + len, client.AudioTrack.Description.Length - sizeof(int) - len);
      // config is read as hex, so "1210" gives 4624; a value that is not a valid integer here or
      // in the next three keys makes Int32.Parse throw.
      int configurationDescriptor = Int32.Parse(ConfigParser.ExtractValue(str2, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
      int sizeLength = Int32.Parse(ConfigParser.ExtractValue(str2, "SizeLength", new char[] { '=' }, new char[] { ';' }));
      int indexLength = Int32.Parse(ConfigParser.ExtractValue(str2, "IndexLength", new char[] { '=' }, new char[] { ';' }));
      int indexDeltaLength = Int32.Parse(ConfigParser.ExtractValue(str2, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
      int streamMuxConfig = 0;
      // A bitrate that fails to parse leaves streamMuxConfig at 0.
      Int32.TryParse(ConfigParser.ExtractValue(str2, "bitrate", new char[] { '=' }, new char[] { ';' }), out streamMuxConfig);
      soundFrame = new Gardalor.Frames.Sound.RawRTPAACFrame(ReferencedBytes.CreateReferencedBytesFrom(b), configurationDescriptor, indexDeltaLength, indexLength, sizeLength, streamMuxConfig);
    }
    else if (String.Compare(str, EncodingFormats.RTP_G711U.ToString(), true) == 0)
    {
      byte[] bytes = g711Codec.Decode(b);
      // A null result from the decoder drops this payload without raising a frame.
      if (bytes == null)
      {
        return;
      }
      soundFrame = new Gardalor.Frames.Sound.RawG711UFrame(ReferencedBytes.CreateReferencedBytesFrom(bytes));
    }
    else if (String.Compare(str, EncodingFormats.RTP_G726_16.ToString(), true) == 0)
    {
      string str2 = Encoding.ASCII.GetString(client.AudioTrack.Description, sizeof(int) + len, client.AudioTrack.Description.Length - sizeof(int) - len);
      // The parameter text is parsed as a whole integer and scaled by 1000, so "16" becomes 16000.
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

  protected virtual void OnRawSoundData(byte[] b)
  {
    if ((b != null) && (b.Length > 0))
    {
    }
  }
}
