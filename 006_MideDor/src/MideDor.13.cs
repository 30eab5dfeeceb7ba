/*
 * Controls pan/tilt/zoom, focus and wipers, plays archive recordings, searches archive fragments
 * and sends two-way audio over the device's HTTP API, mostly by overriding hooks of shared base
 * classes. The PTZ controller posts small XML bodies built from format strings and keeps one flag
 * so that manual focus commands switch the device out of auto focus first. The archive classes
 * choose a client for ordinary or dynamic channel paths, a fixed motion search description and a
 * read loop that can restart the reader. The stream providers mostly swap in a different client or
 * URL.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;

internal class IsapiPtzController : PsiaPtzController
{
  protected const string WiperPathFormat = "ISAPI/PTZCtrl/channels/{0}/auxcontrols/{0}";
  protected const string WiperXmlFormat = "<PTZAux><id>{0}</id><type>{1}</type><status>{2}</status></PTZAux>";
  protected const string FocusConfigPathFormat = "/ISAPI/Image/channels/{0}/focusConfiguration";
  protected const string FocusConfigXmlFormat = "<FocusConfiguration><focusStyle>{0}</focusStyle></FocusConfiguration>";
  protected const string CapabilitiesPathFormat = "/ISAPI/PTZCtrl/channels/{0}/capabilities";
  protected const string Position3DPathFormat = "/ISAPI/PTZCtrl/channels/{0}/position3D";
  protected const string Position3DXmlFormat = "<position3D><StartPoint><positionX>{0}</positionX><positionY>{1}</positionY></StartPoint><EndPoint><positionX>{2}</positionX><positionY>{3}</positionY></EndPoint></position3D>";
  protected bool AutoFocusActive = true;

  public IsapiPtzController(ConnectionParameters conParams) : base(conParams)
  {
  }

  public override void InitializeChannel()
  {
    base.InitializeChannel();
    Capabilities.AutoFocusSupports = true;
    // Both area zoom and move-to depend on the single capabilities GET, so one failed or negative
    // reply disables both.
    Capabilities.AreaZoomSupports = Capabilities.MoveToSupports = IsPosition3DSupported();
    Capabilities.WipersControlSupports = true;
    // Putting the device into auto focus here keeps it in step with AutoFocusActive, which starts
    // as true.
    SetFocusStyle("AUTO");
  }

  protected override void SetFocus(int speed)
  {
    // The first manual focus command after auto focus switches the focus style to manual; later
    // commands skip this request until SetAutoFocus runs.
    if (AutoFocusActive)
    {
      SetFocusStyle("MANUAL");
      AutoFocusActive = false;
    }
    string url = string.Format(FocusUrlFormat, ChannelPath);
    string body = BuildFocusXml(speed);
    SendRequest(url, body);
  }

  protected override void FocusOut(int speed)
  {
    if (AutoFocusActive)
    {
      SetFocusStyle("MANUAL");
      AutoFocusActive = false;
    }
    // The speed is negated so the same focus request drives the lens the other way; for example,
    // speed 3 is sent as -3.
    speed = -1 * speed;
    string url = string.Format(FocusUrlFormat, ChannelPath);
    string body = BuildFocusXml(speed);
    SendRequest(url, body);
  }

  public override void SetAutoFocus()
  {
    if (AutoFocusActive)
    {
      // Already in auto focus, so no request is sent.
      return;
    }
    SetFocusStyle("AUTO");
    AutoFocusActive = true;
  }

  public override void MoveTo(Point point, Size frameSize)
  {
    Point target = ToDevicePoint(point, frameSize);
    string url = string.Format(Position3DPathFormat, ChannelPath);
    // Start and end are the same point, which asks the device to centre on that point rather than
    // zoom to an area.
    SendRequest(url, string.Format(Position3DXmlFormat, target.X, target.Y, target.X, target.Y));
  }

  /// <summary>
  /// Maps frame pixels onto a 0 to 255 grid with Y flipped so that 255 is the top edge; for
  /// example, (320, 120) in a 640x480 frame gives x = 127.5 truncated to 127 and y = 255 - 63.75 =
  /// 191.25 truncated to 191.
  /// </summary>
  private Point ToDevicePoint(Point point, Size frameSize)
  {
    float x = 255f / frameSize.Width * point.X;
    float y = 255f - 255f / frameSize.Height * point.Y;
    Point result = new Point((int)x, (int)y);
    return result;
  }

  public override void ShowRect(Rectangle rect, Size frameSize)
  {
    Point start = ToDevicePoint(rect.Location, frameSize);
    // The bottom-right corner is taken as location plus size, so the two points span the whole
    // rectangle.
    Point end = ToDevicePoint(new Point(rect.X + rect.Width, rect.Y + rect.Height), frameSize);
    string url = string.Format(Position3DPathFormat, ChannelPath);
    SendRequest(url, string.Format(Position3DXmlFormat, start.X, start.Y, end.X, end.Y));
  }

  public override void TurnOnWiper()
  {
    // The channel path fills both placeholders of the wiper path.
    string url = string.Format(WiperPathFormat, ChannelPath);
    string body = string.Format(WiperXmlFormat, ChannelPath, "WIPER", "on");
    SendRequest(url, body);
  }

  public override void TurnOffWiper()
  {
    string url = string.Format(WiperPathFormat, ChannelPath);
    string body = string.Format(WiperXmlFormat, ChannelPath, "WIPER", "off");
    SendRequest(url, body);
  }

  private void SetFocusStyle(string focusStyle)
  {
    string url = string.Format(FocusConfigPathFormat, ChannelPath);
    string body = string.Format(FocusConfigXmlFormat, focusStyle);
    SendRequest(url, body);
  }

  private bool IsPosition3DSupported()
  {
    string url = string.Format(CapabilitiesPathFormat, ChannelPath);
    string response = HttpRequester.ExecuteGetRequest(HttpRequestExecutor, ConParams, url);
    return ParsePosition3DSupport(response);
  }

  internal static bool ParsePosition3DSupport(string xml)
  {
    // A null or empty reply means no 3D positioning, not an error.
    if (string.IsNullOrEmpty(xml))
    {
      return false;
    }
    // Malformed XML makes XDocument.Parse throw.
    XDocument document = XDocument.Parse(xml);
    if (document.Root == null)
    {
      throw new ParsingException("Ошибка при парсинге xml");
    }
    XNamespace ns = document.Root.GetDefaultNamespace();
    XElement element = document.Root.Element(ns + "isSupportPosition3D");
    // A reply without the element is treated as unsupported.
    if (element == null)
    {
      return false;
    }
    string value = element.Value;
    // bool.Parse accepts only true or false, ignoring case and surrounding white space; any other
    // text throws FormatException.
    bool supported = bool.Parse(value);
    return supported;
  }
}

internal class TwoWayAudioStream : SocketStreamBase
{
  private readonly TwoWayAudioControl _audioControl;
  private TcpClient _tcpClient;
  private Stream _stream;

  public TwoWayAudioStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
  {
    _audioControl = new TwoWayAudioControl(conParams);
  }

  /// <summary>
  /// Opens a raw TCP connection, turns audio on through the control object, sends a PUT with zero
  /// content length and checks the reply status; after that, sound frames are written directly to
  /// the same stream.
  /// </summary>
  protected override bool Initialize()
  {
    base.ParseHostAndPort(80);
    _tcpClient = SocketFactory.CreateTcpClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
    _tcpClient.Connect(Host, Port);
    _stream = _tcpClient.GetStream();
    _audioControl.SetActive(true);
    string request = BuildAudioRequest();
    byte[] requestBytes = Encoding.UTF8.GetBytes(request);
    byte[] response = new byte[100];
    _stream.Write(requestBytes, 0, requestBytes.Length);
    // Up to 100 bytes of the reply are read; only a 2xx status line counts as success.
    int read = _stream.Read(response, 0, 100);
    // The reply is split on spaces, so for "HTTP/1.1 200 OK" the second token is "200".
    string[] statusLine = Encoding.ASCII.GetString(response, 0, read).Split(' ');
    return statusLine.Length > 1 && statusLine[1].StartsWith("2");
  }

  protected override void Release()
  {
    // Audio is switched off before the socket is closed.
    _audioControl.SetActive(false);
    SocketDisposer.Close(_tcpClient);
    _tcpClient = null;
  }

  private string BuildAudioRequest()
  {
    string authorization = "Basic " + AuthHeaderBuilder.BuildBasicCredentials(Credentials.UserName, Credentials.Password);
    return string.Format("PUT {0}/{1}/audioData HTTP/1.1\r\nHOST: {2}\r\nUser-Agent: VELDEDOR-HTTP/1.0\r\nAccept: text/html,application/xhtml+xml,application/xml;q=0.9,*.*;q=0.8\r\nAccept-Language: ZH-cn;zh;q=0.5\r\nAccept-Charset: gb2312,utf8;q=0.7,*;q=0.7\r\nAuthorization: {3}\r\nConnection: keep-alive\r\nContent-Length: 0\r\nContent-Type: application/octet-stream\r\n\r\n", "/PSIA/Custom/SelfExt/TwoWayAudio/channels", _audioControl.ChannelId, Host, authorization);
  }

  protected override void SendSoundFrame(RawSoundFrame frame)
  {
    // The frame's undecoded bytes are written as they are, with no per-frame header.
    _stream.Write(frame.UndecodedRefData.Buffer, frame.UndecodedRefData.Offset, frame.UndecodedRefData.Length);
  }
}

public class SoundStreamProvider : SubStreamSelector
{
  public SoundStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
  {
    FeatureFlags.SoundBitOrder = GBitOrder.LittleEndian;
    FeatureFlags.SetSoundSupport(true);
  }
}

internal class VideoMotionArchiveSearch : PsiaArchiveSearcher
{
  /// <summary>
  /// Fixed search description that asks for at most 40 results with motion metadata.
  /// </summary>
  private readonly XElement _searchDescription = new XElement("CMSearchDescription", new XElement("maxResults", 40), new XElement("metadataList", new XElement("metadataDescriptor", "//metadata.psia.org/VideoMotion")));

  public VideoMotionArchiveSearch(ConnectionParameters conParams, string trackId) : base(conParams, trackId)
  {
  }

  /// <summary>
  /// Any description passed by the caller is ignored in favour of the fixed one.
  /// </summary>
  public override List<ArchiveFragment> SearchFragments(DateTime start, DateTime end, XElement searchDescription = null)
  {
    return base.SearchFragments(start, end, _searchDescription);
  }
}

internal class SpeedArchiveStream : PsiaArchiveFrameProvider
{
  public SpeedArchiveStream(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
  {
  }

  protected override string GetSpeedCommand()
  {
    // A speed matches a step when the two differ by less than 0.001, so floating-point error does
    // not prevent a match.
    for (int i = 0; i < PsiaArchiveFrameProvider.SpeedSteps.Length; i++)
    {
      if (Math.Abs(ArchiveSubParams.Speed - PsiaArchiveFrameProvider.SpeedSteps[i]) < 0.001)
      {
        // The en-US culture gives a dot decimal separator with three places whatever the system
        // locale.
        return PsiaArchiveFrameProvider.SpeedSteps[i].ToString("F3", CultureInfo.GetCultureInfo("en-US"));
      }
    }
    // Speeds that match no step fall back to normal speed.
    return "1.000";
  }

  protected override PsiaArchiveSearcher CreateArchiveSearcher(string trackId)
  {
    return new VideoMotionArchiveSearch(conParams, trackId);
  }

  protected override ArchiveReaderBase CreateArchiveReader(ArchiveRequestParameters parameters)
  {
    return new ArchiveFrameRequest(parameters, PlaybackUri, RequestedStart.ToLocalTime(), RequestedEnd.ToLocalTime(), ReaderSettings, null, null);
  }
}

internal class ChannelArchiveSearch : ArchiveProviderBase
{
  public ChannelArchiveSearch(ConnectionParameters conParams) : base(conParams)
  {
  }

  public override List<ArchiveFragment> SearchFragments(DateTime start, DateTime end)
  {
    PsiaClient client = new PsiaClient(ConParams);
    // Channel number 0 is treated as channel 1.
    Track track = client.GetTrackByChannel(ConParams.ChannelNum == 0 ? 1 : ConParams.ChannelNum);
    PsiaArchiveSearcher searcher = CreateSearcher(track.TrackId);
    return searcher.SearchFragments(start, end, null);
  }

  protected virtual PsiaArchiveSearcher CreateSearcher(string trackId)
  {
    return new VideoMotionArchiveSearch(ConParams, trackId);
  }
}

internal class DynamicChannelPaths : PsiaClient
{
  public DynamicChannelPaths(ConnectionParameters conParams) : base(conParams)
  {
  }

  /// <summary>
  /// Points the client at dynamic channel and video input lists, with matching XML element names,
  /// in place of the ordinary ones.
  /// </summary>
  protected override string GetChannelsPath()
  {
    return "/PSIA/Custom/SelfExt/ContentMgmt/DynStreaming/channels";
  }

  protected override string GetVideoInputsPath()
  {
    return "/PSIA/Custom/SelfExt/ContentMgmt/DynVideo/inputs";
  }

  protected override string GetChannelElementName()
  {
    return "dynStreamingChannel";
  }

  protected override string GetVideoInputIdElementName()
  {
    return "dynVideoInputChannelID";
  }

  protected override string GetVideoInputElementName()
  {
    return "DynVideoInputChannel";
  }
}

internal class DynamicSubStreamProvider : SubStreamBase
{
  public DynamicSubStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
  {
  }

  protected override PsiaClient CreatePsiaClient()
  {
    return new DynamicChannelPaths(conParams);
  }
}

internal class DynamicArchiveSearch : ArchiveProviderBase
{
  public DynamicArchiveSearch(ConnectionParameters conParams) : base(conParams)
  {
  }

  public override List<ArchiveFragment> SearchFragments(DateTime start, DateTime end)
  {
    DynamicChannelPaths client = new DynamicChannelPaths(ConParams);
    // The channel number is used as it is, unlike ChannelArchiveSearch, which maps 0 to 1.
    Track track = client.GetTrackByChannel(ConParams.ChannelNum);
    PsiaArchiveSearcher searcher = new PsiaArchiveSearcher(ConParams, track.TrackId);
    return searcher.SearchFragments(start, end, null);
  }
}

/// <summary>
/// Reads frames in a loop until HandleEndOfArchive sets stopped; any other exception leaves Run
/// after Cleanup has run.
/// </summary>
internal class RestartingReadLoop : ReadLoopBase
{
  private bool _restartPending;

  public override void Run(out bool stopped)
  {
    stopped = false;
    // Set so that the first ReadNext resets the reader before reading.
    _restartPending = true;
    while (!stopped)
    {
      try
      {
        ReadNext();
      }
      catch (EndOfArchiveException)
      {
        HandleEndOfArchive(ref stopped);
      }
      catch (ThreadAbortException)
      {
        // After a thread abort the flag stays set, so Cleanup aborts the reader and the next Run
        // starts with a reset.
        _restartPending = true;
        throw;
      }
      finally
      {
        // Cleanup runs after every iteration, whether it succeeded or threw.
        Cleanup();
      }
    }
  }

  protected override void ReadNext()
  {
    base.ThrowIfStopped();
    if (_restartPending)
    {
      Reader.Reset();
      _restartPending = false;
    }
    Reader.ReadFrame();
  }

  protected override void Cleanup()
  {
    if (_restartPending)
    {
      // The flag is still set when the reset never ran, for example when ThrowIfStopped or Reset
      // threw, so the read is aborted before it is ended.
      Reader.Abort();
    }
    Reader.EndRead();
  }
}

internal class GapSkippingArchiveStream : PsiaArchiveFrameProvider
{
  public GapSkippingArchiveStream(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
  {
    ReadLoop = new RestartingReadLoop();
  }

  protected override PsiaClient CreatePsiaClient()
  {
    return new DynamicChannelPaths(conParams);
  }

  protected override void OnSearchCompleted()
  {
  }

  protected override TimeSpan GetRequestTimeout()
  {
    // Requests to the device time out after one second.
    return new TimeSpan(0, 0, 1);
  }

  protected override void OnVideoFrame(RawVideoFrame frame)
  {
    // Jumps only when a next fragment exists, playback is within one second of the current
    // fragment's end and the two fragments do not meet; for example, with an end at 10:00:00 and
    // the next start at 10:05:00, a frame at 09:59:59.5 moves the start to 10:05:00 and asks for a
    // restart.
    if (FragmentIndex + 1 < Fragments.Count && CurrentTime >= Fragments[FragmentIndex].EndTime.AddSeconds(-1d) && Fragments[FragmentIndex].EndTime != Fragments[FragmentIndex + 1].StartTime)
    {
      ArchiveSubParams.StartTime = Fragments[FragmentIndex + 1].StartTime;
      Session.RestartRequested = true;
    }
  }
}

internal class MixedChannelSubStreamProvider : SubStreamBase
{
  public MixedChannelSubStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
  {
  }

  private int GetAnalogChannelCount()
  {
    // Finds a dash followed by two digits in the model name; for example, a model "ABC-08XYZ"
    // gives 8, and a model without such a match gives 0.
    Regex regex = new Regex("-(?<channelsCount>\\d{2})");
    string response = HttpRequester.ExecuteGetRequest(new CameraWebClient(), base.ConParams, "/PSIA/System/deviceInfo");
    XDocument document = XDocument.Parse(response);
    XNamespace ns = document.Root.GetDefaultNamespace();
    string model = document.Root.Element(ns + "model").Value;
    Match match = regex.Match(model);
    if (match.Success)
    {
      return int.Parse(match.Groups["channelsCount"].Value);
    }
    return 0;
  }

  protected override PsiaClient CreatePsiaClient()
  {
    int analogChannelCount = GetAnalogChannelCount();
    if (base.ConParams.ChannelNum > analogChannelCount)
    {
      // Channels past the analog ones are numbered from zero within the dynamic list; for example,
      // with 16 analog channels, channel 18 gets offset 1.
      ChannelOffset = base.ConParams.ChannelNum - 1 - analogChannelCount;
    }
    // Only channels past the analog count use the dynamic channel paths.
    if (base.ConParams.ChannelNum > analogChannelCount)
    {
      return new DynamicChannelPaths(base.ConParams);
    }
    return new PsiaClient(base.ConParams);
  }
}

internal class PanoramicStreamProvider : StreamProviderBase
{
  public PanoramicStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
  {
  }

  protected override string ResolveStreamUrl()
  {
    PanoramicModeAreaNumber mode = (PanoramicModeAreaNumber)base.ConParams.PanoramicMode;
    // The area number is followed by "01"; for example, area 2 gives "/Streaming/Channels/201".
    string url = string.Format("/Streaming/Channels/{0}01", mode.AreaNumber);
    return url;
  }

  protected override int GetRtspPort()
  {
    return 554;
  }
}
