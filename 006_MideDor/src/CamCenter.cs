/*
 * Receives camera video over a Session (the SimpleIpSubStream alias) and passes it on as frames.
 * H.264 fragments are cut at 4-byte start codes and each piece goes to H264Assembler. MJPEG
 * fragments that begin with the JPEG start-of-image bytes are wrapped as raw frames and pushed.
 * The SIMPLE-IP subclasses first read a camera page over HTTP to learn the server port and store
 * it in port. Only then does the base OpenStream build and connect the Session, which PlaybackLoop
 * runs with OnFragment and ClearSources closes. SpcNalUnitSplitter supplies the byte splitting and
 * a chunk accumulator, and DigestChallenge7 parses a digest header and makes a client nonce.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.SimpleIP.Models.Simpleip_SPC.Video;
using MideDor.DevCon.SimpleIP.Models.Simpleip.Video;
// The SPC session on the camera's serverport (nowhere under this name) is the written SimpleIpSubStream (README).
using Session = MideDor.DevCon.SimpleIP.Models.Simpleip.Video.SimpleIpSubStream;

/// <summary>
/// Plain settings holder for a camera connection, with four abstract steps. Each step takes a uid
/// and a showResult flag and reports success as a bool; nothing shown here fixes the order in which
/// subclasses call them.
/// </summary>
public abstract class CameraStreamBase5
{
    public string Hostname;
    public string Username;
    public int Port;
    public int VideoHeight;
    public int FrameRate;
    public int BitRate;
    public int GopLength;
    public int Quality;
    public int ChannelIndex;
    public int MaxRetries;
    public string Path;
    public string Query;
    public string Token;
    public string SessionKey;
    public string Password;
    public string DeviceModel;
    public string DeviceSerial;
    public string ProfileName;
    public byte[] KeyFrameHeader;
    public string CodecName;

    //---------network streams
    public MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType TransportType;
    public MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType FallbackTransportType;

    public FlagSet Options;
    public int ReconnectDelay;
    public bool IsAuthenticated;
    public int Timeout;
    /// <summary>
    /// Filled from a camera's authentication header through the DigestChallenge7 constructor.
    /// </summary>
    public DigestChallenge7 Challenge;
    public string ServerName;
    public string Location;
    public string BaseUrl;
    public string FirmwareVersion;
    public string Manufacturer;
    public bool IsSecure;
    public bool IsLoggedIn;
    public string AudioCodec;
    public int SequenceNumber;

    public abstract bool TryLogin(string uid, bool showResult);
    public abstract bool ProbeCapabilities(string uid, bool showResult);
    public abstract bool OpenControlChannel(string uid, bool showResult);
    public abstract bool NegotiateTransport(string uid, bool showResult);

    /// <summary>
    /// Default payload type numbers and version; subclasses or callers may overwrite them, as every
    /// field here is public.
    /// </summary>
    public int PayloadTypeVideo = 96;
    public int PayloadTypeAudio = 97;
    public int PayloadTypeMetadata = 69;
    public int PayloadVersion = 1;

    public bool IsEnabled = true;
    public bool IsActive = true;
    public string UserAgent = "";
    public string Referer = "";
    public string CustomHeader = "";

    public bool AutoReconnect = true;
}

/// <summary>
/// class DigestChallenge7 - response to video camera 401 error
/// </summary>
public class DigestChallenge7
{
    public string Realm;        // realm
    public string Nonce;        // nonce
    public string Qop;          // qop
    public string DigestUri;    // uri
    public string CNonce;       // cnonce
    public string NonceCount;   // nc

    /// <summary>
    /// b is the header text that realm, nonce and qop are read from, and c is the request URI,
    /// stored unchanged as DigestUri.
    /// </summary>
    public DigestChallenge7(string b, string c)
    {
        // Realm and nonce are taken from between double quotes after their keys.
        Realm = TextParser.GetFieldValue(b, "realm=", new char[] { '"' }, new char[] { '"' });
        Nonce = TextParser.GetFieldValue(b, "nonce=", new char[] { '"' }, new char[] { '"' });
        // Qop is parsed only when the header mentions qop; otherwise it stays null. Its value ends
        // at the first comma or closing quote.
        if (b.Contains("qop"))
            Qop = TextParser.GetFieldValue(b, "qop=", new char[] { '"' }, new char[] { ',', '"' });
        
        DigestUri = c;
        // The nonce count is fixed at the first use, so every response built from this object
        // counts as request one.
        NonceCount = "00000001";

        var firstRandom = new byte[16];
        var secondRandom = new byte[16];
        var thirdRandom = new byte[16];
        System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(firstRandom);
        System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(secondRandom);
        System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(thirdRandom);
        // Only the first 4 bytes of each 16-byte random buffer are used, read as a signed int and
        // formatted as hex with at least two digits. For example, 255 gives "ff" and 4096 gives
        // "1000", while a negative int gives 8 digits. The three strings are concatenated with no
        // separator.
        CNonce = BitConverter.ToInt32(firstRandom, 0).ToString("x2") + BitConverter.ToInt32(secondRandom, 0).ToString("x2") + BitConverter.ToInt32(thirdRandom, 0).ToString("x2");
    }
}

/// <summary>
/// Collects received chunks into whole frames and cuts byte buffers at a marker sequence. The
/// static splitters share no state with the instance accumulator.
/// </summary>
public class SpcNalUnitSplitter
{
    /// <summary>
    /// 40 MiB, which is 41,943,040 bytes of buffered chunks before the accumulator gives up on the
    /// current frame.
    /// </summary>
    private const long MaxBufferSize = 1024 * 1024 * 40; // Max size of Video Data Collection

    private long bufferedLength = 0; // Variable of accumulated Bytes length
    /// <summary>
    /// Arrays are stored as given, not copied, so a caller must not reuse an array it has appended
    /// before the frame is returned.
    /// </summary>
    private List<byte[]> chunks = new List<byte[]>();

    public void Reset()
    {
        chunks.Clear();
        bufferedLength = 0;
    }

    /// <summary>
    /// Appends chunk b, and when c is true it returns all buffered chunks joined in arrival order,
    /// else null. For example, appending 3 bytes with false and then 5 bytes with true returns one
    /// 8-byte array and leaves the buffer empty.
    /// </summary>
    public byte[] Append(byte[] b, bool c)
    {
        // A null chunk changes nothing, even when c is true, so a pending frame stays buffered.
        if (b == null)
            return null;

        chunks.Add(b);
        bufferedLength += b.Length;

        if (c)
        {
            var frame = new byte[bufferedLength];
            int offset = 0;

            for (int index = 0; index < chunks.Count; index++)
            {
                byte[] chunk = chunks[index];
                Buffer.BlockCopy(chunk, 0, frame, offset, chunk.Length);
                offset += chunk.Length;
            }

            // Clearing after the copy makes the next call start a new frame.
            Reset();
            return frame;
        }

        // Past the limit, everything buffered so far is dropped and null is returned, so the
        // partial frame is lost and collection restarts with the next chunk.
        if (bufferedLength > MaxBufferSize)
            Reset();
        

        return null;
    }

    /// <summary>
    /// Cuts b into pieces that each start with marker c and run up to the next marker or the end.
    /// Bytes before the first marker are dropped, and no marker yields an empty list. A marker
    /// directly followed by byte 182 ends splitting, with the rest of b from that marker kept as
    /// one piece.
    /// </summary>
    public static List<byte[]> SplitFramesAtMarker(byte[] b, byte[] c)
    {
        var pieces = new List<byte[]>(4);

        if (b == null || c == null || b.Length < 1 || c.Length < 1)
            return pieces;

        int markerStart = ByteSearch.IndexOf2(b, c, 0, b.Length);
        while (markerStart >= 0)
        {
            if (markerStart + c.Length > b.Length)
                break;

            // The length test keeps the index inside b, so a marker at the very end of b never
            // reads past it.
            if (markerStart + c.Length < b.Length && b[markerStart + c.Length] == 182)
            {
                var tail = new byte[b.Length - markerStart];
                Buffer.BlockCopy(b, markerStart, tail, 0, tail.Length);
                pieces.Add(tail);
                break;
            }

            int nextMarkerStart = ByteSearch.IndexOf2(b, c, markerStart + c.Length, b.Length - markerStart - c.Length);
            // nextMarkerStart > 0 rather than >= 0 is enough, because the search starts after
            // markerStart + c.Length and so can never return 0. Any negative value means this piece
            // runs to the end of b.
            if (nextMarkerStart > 0)
            {
                var piece = new byte[nextMarkerStart - markerStart];
                Buffer.BlockCopy(b, markerStart, piece, 0, piece.Length);
                pieces.Add(piece);
            }
            else
            {
                var lastPiece = new byte[b.Length - markerStart];
                Buffer.BlockCopy(b, markerStart, lastPiece, 0, lastPiece.Length);
                pieces.Add(lastPiece);
            }

            // A negative nextMarkerStart ends the loop after the tail piece has been added.
            markerStart = nextMarkerStart;
        }

        return pieces;
    }

    /// <summary>
    /// Same cutting without the 182 rule. For example, with c = {0,0,0,1} and b =
    /// {0,0,0,1,A,B,0,0,0,1,C}, the result is {0,0,0,1,A,B} and {0,0,0,1,C}.
    /// </summary>
    public static List<byte[]> SplitNalUnits(byte[] b, byte[] c)
    {
        var pieces = new List<byte[]>(4);

        if (b == null || c == null || b.Length < 1 || c.Length < 1)
            return pieces;

        int markerStart = ByteSearch.IndexOf2(b, c, 0, b.Length);
        while (markerStart >= 0)
        {
            if (markerStart + c.Length > b.Length)
                break;

            int nextMarkerStart = ByteSearch.IndexOf2(b, c, markerStart + c.Length, b.Length - markerStart - c.Length);
            if (nextMarkerStart > 0)
            {
                var piece = new byte[nextMarkerStart - markerStart];
                Buffer.BlockCopy(b, markerStart, piece, 0, piece.Length);
                pieces.Add(piece);
            }
            else
            {
                var lastPiece = new byte[b.Length - markerStart];
                Buffer.BlockCopy(b, markerStart, lastPiece, 0, lastPiece.Length);
                pieces.Add(lastPiece);
            }

            markerStart = nextMarkerStart;
        }

        return pieces;
    }

    /// <summary>
    /// Like SplitNalUnits, but each copied piece gets one zero byte in front, turning a 3-byte
    /// start code into a 4-byte one.
    /// </summary>
    public static List<byte[]> SplitNalUnitsPadded(byte[] b, byte[] c)
    {
        var pieces = new List<byte[]>(4);

        if (b == null || c == null || b.Length < 1 || c.Length < 1)
            return pieces;

        int markerStart = ByteSearch.IndexOf2(b, c, 0, b.Length);
        while (markerStart >= 0)
        {
            if (markerStart + c.Length > b.Length)
                break;

            int nextMarkerStart = ByteSearch.IndexOf2(b, c, markerStart + c.Length, b.Length - markerStart - c.Length);
            if (nextMarkerStart > 0)
            {
                // The extra leading slot stays zero, because the copy writes from index 1. For
                // example, with c = {0,0,1} and b = {0,0,1,X,0,0,1,Y}, the result is {0,0,0,1,X}
                // and {0,0,0,1,Y}.
                var piece = new byte[nextMarkerStart - markerStart + 1];
                Buffer.BlockCopy(b, markerStart, piece, 1, piece.Length - 1);
                pieces.Add(piece);
            }
            else
            {
                var lastPiece = new byte[b.Length - markerStart + 1];
                Buffer.BlockCopy(b, markerStart, lastPiece, 1, lastPiece.Length - 1);
                pieces.Add(lastPiece);
            }

            markerStart = nextMarkerStart;
        }

        return pieces;
    }



}

/// <summary>
/// H264StreamBase6 - H.264 camera frame receiver
/// </summary>
public abstract class H264StreamBase6: H264CameraStream4
{
    /// <summary>
    /// Created by OpenStream and set back to null by ClearSources; PlaybackLoop needs it non-null.
    /// </summary>
    protected Session Session;

    public H264StreamBase6(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

    /// <summary>
    /// The base open runs first, and the value returned here comes only from Session.Connect.
    /// </summary>
    protected override bool OpenStream(CancellationToken b)
    {
        base.OpenStream(b);

        // Uses host and port as they stand, so a subclass must set both before calling this
        // method, as H264Stream2 does.
        Session = new Session(
          Credentials2, host,
          port,
          conParams.IsNarrow, Simpleip_SPC600SStreamType.VideoOnly,
          conParams.IsIpv6Enabled);

        return Session.Connect();
    }

    protected override void ClearSources()
    {
      try
      {
        // Session is set to null on both the normal and the exception path, so the next OpenStream
        // always builds a new session.
        if (Session != null)
        {
          Session.Close();
          Session = null;
        }
      }
      catch (Exception ex)
      {
        Session = null;
        throw;
      }
    }

    protected override void PlaybackLoop(CancellationToken b)
    {
      // Passes OnFragment as the data callback and null for the other two callbacks, along with
      // the cancellation token.
      Session.Run(OnFragment, null, null, b);
    }

    /// <summary>
    /// A fragment holding no 4-byte start code yields no pieces and is ignored, and bytes before
    /// the first start code are dropped. Each piece keeps its start code and is passed whole from
    /// offset 0, with StreamId and the shared startTicks.
    /// </summary>
    private void OnFragment(byte[] fragment)
    {
        if (fragment == null || fragment.Length == 0)
            return;

        var startCode = new byte[4] { 0, 0, 0, 1 };
        List<byte[]> nalUnits = SpcNalUnitSplitter.SplitNalUnits(fragment, startCode);

        // Handle DATA packet
        if (nalUnits.Count > 0)
        {
            for (int i = 0; i < nalUnits.Count - 1; i++)
            {
              H264Assembler.ProcessNalUnit(nalUnits[i],
                0, nalUnits[i].Length,
                true, StreamId, ref startTicks);
            }
            H264Assembler.ProcessNalUnit(nalUnits[nalUnits.Count - 1],
                0, nalUnits[nalUnits.Count - 1].Length,
                true, StreamId, ref startTicks);
        }
    }

    private void OnAuxPacket(byte[] b)
    {
        if (b != null && b.Length != 0) { }
    }
}

/// <summary>
/// H264Stream2 - H264StreamBase6 for SIMPLE-IP cameras
/// </summary>
public class H264Stream2 : H264StreamBase6
{
  public H264Stream2(ConnectionParameters conParams, SubStreamParameters subParams)
      : base(conParams, subParams)
  {
    // Takes the IP part of the configured address, falling back to the whole address string.
    host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.IP, conParams.Address);
  }

  /// <summary>
  /// Learns the server port over HTTP before the base opens the session. An empty or null answer
  /// returns false without creating a Session.
  /// </summary>
  protected override bool OpenStream(CancellationToken stopCancellationToken)
  {
    var cameraPort = QueryServerPort();
    if (String.IsNullOrEmpty(cameraPort))
      return false;
    // int.Parse runs outside any try, so a non-numeric port answer throws to the caller instead of
    // returning false.
    port = int.Parse(cameraPort);

    return base.OpenStream(stopCancellationToken);
  }

  /// <summary>
  /// Temporarily sets port to the address's port (default 80) to fetch the page, then scans its
  /// lines for the first one that mentions serverport. Returns "" when no line matches and null
  /// when any step throws.
  /// </summary>
  protected virtual String QueryServerPort()
  {
    try
    {
      port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
      var vstrAnsws = CameraHttpClient3.GetLines(Credentials2, "http://" + host + ":" + port + "/content/advc.asp");
      String ret = "";

      for (int i = 0; i < vstrAnsws.Length; i++)
      {
        if (vstrAnsws[i].Contains("serverport"))
        {
          // Reads the value after "=" that ends at ";".
          ret = TextParser.GetFieldValue(vstrAnsws[i], "=", new[] { ' ' }, new[] { ';' });
          break;
        }
      }

      return ret;
    }
    catch (System.Exception e)
    {
      return null;
    }
  }

  protected virtual String GetAuthorization()
  {
    return null;
  }

  public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
  {
    var myNetworkCreds = new System.Net.NetworkCredential(conParams.Login, conParams.Password);
    var hostname = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.IP, conParams.Address);
    int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
  }
}

/// <summary>
/// MjpegStreamBase6 - MJPEG camera frame receiver
/// </summary>
public abstract class MjpegStreamBase6 : FrameProviderBase3
{
  protected Session Session;

  public MjpegStreamBase6(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams) { }

  protected override bool OpenStream(CancellationToken b)
  {
    // New ids and zeroed timestamps on every open, so each reconnection starts a separate video
    // and metadata stream.
    StreamId = Guid.NewGuid();
    FrameTimestamp = 0L;

    MetadataStreamId = Guid.NewGuid();
    MetadataTimestamp = 0L;

    // As in H264StreamBase6, host and port must already hold the server address, which
    // MjpegStream3 sets before calling this method.
    Session = new Session(
      Credentials2, host,
      port,
      conParams.IsNarrow, Simpleip_SPC600SStreamType.VideoOnly,
      conParams.IsIpv6Enabled);

    return Session.Connect();
  }

  protected override void ClearSources()
  {
    try
    {
      if (Session != null)
      {
        Session.Close();
        Session = null;
      }
    }
    catch (Exception ex)
    {
      Session = null;
      throw;
    }
  }

  protected override void PlaybackLoop(CancellationToken b)
  {
    Session.Run(OnFragment, null, null, b);
  }

  /// <summary>
  /// Fragments are treated as complete JPEG images. Only those starting with the bytes FF D8, the
  /// JPEG start-of-image marker, become frames, and all others are dropped.
  /// </summary>
  private void OnFragment(byte[] fragment)
  {
    if (fragment == null || fragment.Length == 0)
      return;

    // Handle base frame
    if (fragment.Length > 1 && fragment[0] == 0xFF && fragment[1] == 0xD8)
    {
      var aFrame = new RawMJPEGFrame();
      PublishRawFrame(aFrame);
      // The fragment bytes are attached as the frame's undecoded data before PushFrame hands the
      // frame on.
      aFrame.UndecodedRefData = ReferencedBytesFactory.CreateReferencedBytesFrom(fragment);
      PushFrame(aFrame);
    }
  }
}

/// <summary>
/// MjpegStream3 - MjpegStreamBase6 for SIMPLE-IP cameras
/// </summary>
public class MjpegStream3 : MjpegStreamBase6
{
    /// <summary>
    /// Same host rule as H264Stream2: the IP part of the address, or the whole address.
    /// </summary>
    public MjpegStream3(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.IP, conParams.Address);
    }

    /// <summary>
    /// Same order as H264Stream2.OpenStream: query the server port, parse it, then open the base
    /// session.
    /// </summary>
    protected override bool OpenStream(CancellationToken stopCancellationToken)
    {
        var cameraPort = QueryServerPort();
        if (String.IsNullOrEmpty(cameraPort))
            return false;
        port = int.Parse(cameraPort);

        return base.OpenStream(stopCancellationToken);
    }

    /// <summary>
    /// Same lookup as H264Stream2.QueryServerPort, returning "" for no match and null for any
    /// exception.
    /// </summary>
    protected virtual String QueryServerPort()
    {
        try
        {
            port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));
            var vstrAnsws = CameraHttpClient3.GetLines(Credentials2, "http://" + host + ":" + port + "/content/advc.asp");
            String ret = "";

            for (int i = 0; i < vstrAnsws.Length; i++)
            {
                if (vstrAnsws[i].Contains("serverport"))
                {
                    ret = TextParser.GetFieldValue(vstrAnsws[i], "=", new[] { ' ' }, new[] { ';' });
                    break;
                }
            }

            return ret;
        }
        catch (Exception e)
        {
            return null;
        }
    }

    protected virtual String GetAuthorization()
    {
        return null;
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var myNetworkCreds = new System.Net.NetworkCredential(conParams.Login, conParams.Password);
        var hostname = NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.IP, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, Basic.Utils.Network.AddressPart.Port, "80"));

    }
}

/// <summary>
/// Pairs a byte-array callback with the channel number it belongs to.
/// </summary>
public class ReceiveCallbackEntry
{
    public Action<byte[]> Callback;
    public int Channel;
    public ReceiveCallbackEntry(Action<byte[]> b, int c) { Callback = b; Channel = c; }
}
