/*
 * Opens camera streams and turns their callbacks into frames. CameraStreamBase3 and its
 * VideoStreamProvider subclass feed received video buffers into a VideoStreamDecoder, whose
 * FrameReceived event calls PushFrame. AudioStreamProvider4 stores a header from one callback and
 * uses it to decode the payloads delivered to another. Each provider runs in order: OpenStream
 * builds and connects a VdgStreamReceiver, PlaybackLoop starts receiving, and ClearSources cancels
 * it. VdgMotionDetector reads up to three motion zones, as fractions of a 320 by 240 frame, and
 * maps the zone bits of each motion frame to rectangles, while CommandPortFinder reads a port
 * number from the configuration page.
 */
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Audio;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Data;
using Basic.Exceptions;
using Basic.Utils.Network;
using MideDor.DevCon.Vidigi.Basic.Video;
// The receiver (the built VdgClient) takes the Caldabex VDG stream kinds (the same values).
using VdgStreamType = MideDor.DevCon.Caldabex.Models.Caldabex_xxx.Video.VdgStreamType;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Discovery;
using System.ServiceModel.Security;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

public abstract class CameraStreamBase3 : CameraStreamBase
{
    /// <summary>
    /// Created anew on each PlaybackLoop call; it decodes the buffers handed to OnMjpeg and raises
    /// FrameReceived into PushFrame.
    /// </summary>
    private VideoStreamDecoder _udpClient;
    protected VdgStreamReceiver FrameSource;
    protected byte[] StartCodePrefix;

    /// <summary>
    /// One matcher instance is shared by every Submit call in this class, both the two fixed
    /// sequences and the received buffers.
    /// </summary>
    private readonly VideoCodec2 _prefixMatcher = new RawVideoCodec();

    public CameraStreamBase3(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        StartCodePrefix = new byte[] { 0, 0, 1 };
    }

    /// <summary>
    /// Expects ipAddress, port and auxiliaryLabel to be set already; VideoStreamProvider.OpenStream
    /// fills them before calling this. IsSoundOn only picks the stream kind, and the same byte
    /// table goes to both branches.
    /// </summary>
    protected override bool OpenStream(CancellationToken token)
    {
        if (conParams.IsSoundOn)
        {
            FrameSource = new VdgStreamReceiver(credentials, ipAddress, port, auxiliaryLabel, conParams.IsNarrow,
                VdgStreamType.VideoAndAudio, new byte[] { 1, 3, 2 });
        }
        else
        {
            FrameSource = new VdgStreamReceiver(credentials, ipAddress, port, auxiliaryLabel, conParams.IsNarrow,
                VdgStreamType.VideoOnly, new byte[] { 1, 3, 2 });
        }
        // The result of Connect is returned as is, so a failed connection reaches the caller as
        // false, not as an exception.
        return FrameSource.Connect();
    }

    /// <summary>
    /// Used to tear down the receiver made by OpenStream. Calling it twice is harmless because the
    /// field is cleared after the first Cancel.
    /// </summary>
    protected override void ClearSources()
    {
        try
        {
            if (FrameSource != null)
            {
                FrameSource.Cancel();
                FrameSource = null;
            }
        }
        catch (Exception)
        {
            // The field is cleared even when Cancel throws, so a later call does not cancel the
            // same receiver again; the exception is still passed on.
            FrameSource = null;
            throw;
        }
    }

    /// <summary>
    /// The decoder must be created and subscribed before StartReceiving, because that call starts
    /// delivering buffers to OnMjpeg, which uses _udpClient.
    /// </summary>
    protected override void PlaybackLoop(CancellationToken token)
    {
        _udpClient = new VideoStreamDecoder(memoryManager);
        _udpClient.FrameReceived += PushFrame;

        var magicMJPEG = new byte[] { 0, 0, 1, (byte)0xb0, (byte)0x01 };
        var magicH264 = new byte[] { 0, 0, 1, (byte)0xb5, (byte)0x09 };

        // The two fixed byte sequences are submitted, in this order, before any received data,
        // using the same matcher as the received buffers.
        _udpClient.Submit(magicMJPEG, 0, magicMJPEG.Length, true, _prefixMatcher);
        _udpClient.Submit(magicH264, 0, magicH264.Length, true, _prefixMatcher);

        // Callbacks are passed by position; the first one, OnMjpeg, forwards its buffers to the
        // decoder. The token is handed to the receiver for cancellation.
        FrameSource.StartReceiving(OnMjpeg, OnMpeg4, OnG726Sound, OnAdpcmSound, token);
    }

    private void OnMjpeg(byte[] b)
    {
        _udpClient.Submit(b, true, _prefixMatcher);
    }

    private void OnMpeg4(byte[] b)
    {
    }

    private void OnG726Sound(byte[] b)
    {
    }

    private void OnAdpcmSound(byte[] b)
    {
        if (conParams.IsCamMDEnabled)
        {
            return;
        }
    }
}

public class VideoStreamProvider : CameraStreamBase3
{
    public VideoStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    { }

    /// <summary>
    /// Builds the stream address from conParams before the base connects. The IP part falls back to
    /// the whole Address string, and the port falls back to "80"; int.Parse throws when the port
    /// part is not numeric.
    /// </summary>
    protected override bool OpenStream(CancellationToken token)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        // MainStream selects query value "0" and Extra selects "1". Any other stream type leaves
        // auxiliaryText as it was, and if that is null or empty the method returns false without
        // connecting.
        if (subParams.StreamType == Gardalor.StreamTypes.MainStream)
        {
            auxiliaryText = GetPrimaryStreamPath();
        }
        else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
        {
            auxiliaryText = GetSecondaryStreamPath();
        }
        if (String.IsNullOrEmpty(auxiliaryText))
        {
            return false;
        }
        // The label joins the http scheme, IP, port and query path, for example port 8080 with the
        // main stream gives ":8080/GetStream.cgi?Video=0" after the IP.
        auxiliaryLabel = String.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);

        return base.OpenStream(token);
    }

    protected String GetPrimaryStreamPath()
    {
        return GetEvi9XXqQuery("0");
    }

    protected String GetSecondaryStreamPath()
    {
        return GetEvi9XXqQuery("1");
    }

    private String GetEvi9XXqQuery(String h264)
    {
        return "/GetStream.cgi?Video=" + h264;
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var creds = new NetworkCredential(conParams.Login, conParams.Password);
        var ip = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        var port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }
}

/// <summary>
/// Audio-only provider. It keeps the last parsed ExtendedFrameHeader in AudioHeader and uses it to
/// decode each payload that follows.
/// </summary>
public class AudioStreamProvider4 : CameraStreamBase
{
    private AudioFrameDispatcher _client;
    protected VdgStreamReceiver FrameSource;
    protected ExtendedFrameHeader AudioHeader;

    /// <summary>
    /// The address and audio path are fixed here, not in OpenStream, so they are ready before the
    /// base class calls OpenStream; the port defaults to 80.
    /// </summary>
    public AudioStreamProvider4(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        auxiliaryText = "/GetStream.cgi?Audio=0";
        auxiliaryLabel = String.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);
    }

    protected override bool OpenStream(CancellationToken token)
    {
        if (conParams.IsSoundOn)
        {
            FrameSource = new VdgStreamReceiver(credentials, ipAddress, port, auxiliaryLabel, conParams.IsNarrow,
                VdgStreamType.VideoAndAudio, new byte[] { 4 });
        }
        else
        {
            FrameSource = new VdgStreamReceiver(credentials, ipAddress, port, auxiliaryLabel, conParams.IsNarrow,
                VdgStreamType.VideoOnly, new byte[] { 4 });
        }
        return FrameSource.Connect();
    }

    /// <summary>
    /// Same rules as CameraStreamBase3.ClearSources: the receiver is cancelled, and the field is
    /// cleared even if Cancel throws.
    /// </summary>
    protected override void ClearSources()
    {
        try
        {
            if (FrameSource != null)
            {
                FrameSource.Cancel();
                FrameSource = null;
            }
        }
        catch (Exception)
        {
            FrameSource = null;
            throw;
        }
    }

    /// <summary>
    /// In the second slot the receiver calls OnMpeg4Sound with payloads, and in the third slot it
    /// calls OnAdpcmSound with headers; the first and fourth slots get no handler.
    /// </summary>
    protected override void PlaybackLoop(CancellationToken token)
    {
        _client = new AudioFrameDispatcher(memoryManager);
        _client.FrameReceived += PushFrame;
        FrameSource.StartReceiving(null, OnMpeg4Sound, OnAdpcmSound, null, token);
    }

    /// <summary>
    /// Decodes one payload with the format described by the header stored by the most recent
    /// OnAdpcmSound call, so that header has to arrive first. Empty or null buffers are ignored.
    /// </summary>
    private void OnMpeg4Sound(byte[] f)
    {
        if ((f == null) || (f.Length <= 0))
        {
            return;
        }
        int rate;
        // Maps the header's rate code to hertz, for example the _22_5K code gives 22050. Any other
        // code throws a ParsingException with a message meaning "unknown sample rate".
        switch (AudioHeader.AudioRate)
        {
            case (byte)ucAudioRate._8K:
                rate = 8000;
                break;
            case (byte)ucAudioRate._16K:
                rate = 16000;
                break;
            case (byte)ucAudioRate._22_5K:
                rate = 22050;
                break;
            case (byte)ucAudioRate._32K:
                rate = 32000;
                break;
            case (byte)ucAudioRate._44_1K:
                rate = 44100;
                break;
            case (byte)ucAudioRate._48K:
                rate = 48000;
                break;
            default:
                throw new ParsingException("Неизвестная частота дискретизации");
        }

        // Codec type 1 is sent as PCM, 5 as IMA ADPCM and 2 through G711UCodec. Type 4 and any
        // other value throw UnsupportedException.
        if (AudioHeader.CodecType == 1)
        {
            _client.PushPayload(f, new PcmAudioFormat(rate, AudioHeader.Channels, AudioHeader.BitsPerSample, default(GBitOrder)));
        }
        else if (AudioHeader.CodecType == 4) // MSAUDIO
        {
            throw new UnsupportedException("Кодек MSADPCM не реализован");
        }
        else if (AudioHeader.CodecType == 5) // INTELADPCM
        {
            _client.PushPayload(f, new ImaAdpcmFormat(rate, default(GBitOrder), AudioHeader.Channels, AudioHeader.BitsPerSample));
        }
        else if (AudioHeader.CodecType == 2)
        {
            _client.PushPayload(f, new G711UCodec());
        }
        else
        {
            throw new UnsupportedException("Неизвестный тип аудиокодека: " + AudioHeader.CodecType);
        }
    }

    private void OnAdpcmSound(byte[] f)
    {
        if ((f == null) || (f.Length <= 0))
        {
            return;
        }
        // The header is replaced rather than merged, so each new header applies to every later
        // payload until the next one arrives.
        AudioHeader = new ExtendedFrameHeader(f, 0, f.Length);
    }
}

/// <summary>
/// Holds a rectangle as fractions of the reference frame, with Width and Height derived from the
/// edges. The static reference sizes are used by VdgMotionDetector to turn camera pixel values into
/// fractions.
/// </summary>
public class MotionRegion6
{
    public readonly double Left;
    public readonly double Top;
    public readonly double Right;
    public readonly double Bottom;
    public readonly double Width;
    public readonly double Height;
    public static double ReferenceWidth = 320.0d;
    public static double ReferenceHeight = 240.0d;

    /// <summary>
    /// The constructor arguments are taken, in order, as Left, Top, Right and Bottom. For example
    /// (0.25, 0.25, 0.75, 0.75) gives a Width and a Height of 0.5 each.
    /// </summary>
    public MotionRegion6(double lcr, double lcc, double lrr, double lrc)
    {
        Left = lcr;
        Top = lcc; ;
        Right = lrr;
        Bottom = lrc;
        Width = Right - Left;
        Height = Bottom - Top;
    }
}

public class VdgMotionDetector
{
    private bool _motionDetected;
    /// <summary>
    /// Starts at 0 and is passed by ref to IntervalTimer.HasTimedOut, which decides when the zone
    /// set is read again.
    /// </summary>
    private int? _lastUpdate;
    /// <summary>
    /// Keys are zone numbers 1 to 3. The dictionary is also the lock object shared by
    /// OnMotionFrame, Initialize and the thread-pool refresh.
    /// </summary>
    private Dictionary<int, MotionRegion6> _mdZoneDictionary;
    private bool _zonesReadFailed;
    private NetworkCredential _cred;
    private String _ipAddr;
    private int _port;
    private Action<Rect[]> _motionDetectedAction;
    private Action _motionLossedAction;

    private double GetWidthRatio(double val)
    { return val / MotionRegion6.ReferenceWidth; }

    private double GetHeightRatio(double val)
    { return val / MotionRegion6.ReferenceHeight; }

    public VdgMotionDetector(
        NetworkCredential cred,
        String ipAddr,
        int port,
        Action<Rect[]> motionDetectedAction,
        Action motionLossedAction)
    {
        _cred = cred;
        _ipAddr = ipAddr;
        _port = port;
        _lastUpdate = new int?(0);
        _motionDetected = false;
        _mdZoneDictionary = new Dictionary<int, MotionRegion6>();
        _motionDetectedAction = motionDetectedAction;
        _motionLossedAction = motionLossedAction;
    }

    /// <summary>
    /// Flag bits 0, 1 and 2 select zones 1, 2 and 3, and a set bit counts only when that zone is
    /// stored. For example Flags = 5 gives {1, 0, 1}, which yields the rectangles of zones 1 and 3
    /// if both exist.
    /// </summary>
    public void OnMotionFrame(ShortHeader mi)
    {
        List<Rect> rectList = new List<Rect>();
        lock (_mdZoneDictionary)
        {
            int[] zones = new int[] { (mi.Flags & 1), (mi.Flags & 2) >> 1, (mi.Flags & 4) >> 2 };
            for (int ind = 0; ind < zones.Length; ind++)
            {
                if (_mdZoneDictionary.ContainsKey(ind + 1) && (zones[ind] != 0))
                {
                    rectList.Add(new Rect(
                        _mdZoneDictionary[ind + 1].Left,
                        _mdZoneDictionary[ind + 1].Top,
                        _mdZoneDictionary[ind + 1].Width,
                        _mdZoneDictionary[ind + 1].Height));
                }
            }
        }

        // A detection callback fires on every frame that has a matching zone, but the loss
        // callback fires only once, on the first frame after detection that has none.
        if (rectList.Count > 0)
        {
            _motionDetected = true;
            // The callback gets its own array, so it never shares the list built under the lock.
            Rect[] copyList = new Rect[rectList.Count];
            rectList.CopyTo(copyList);
            _motionDetectedAction(copyList);
        }
        else if (_motionDetected)
        {
            _motionDetected = false;
            _motionLossedAction();
        }

        // The refresh runs on the thread pool so that the network read in GetMDZones does not
        // block the caller of OnMotionFrame.
        if (IntervalTimer.HasTimedOut(ref _lastUpdate, 60000d, false))
        {
            ThreadPool.QueueUserWorkItem(GetMDZones);
        }
    }

    /// <summary>
    /// Returns true when the zones were read and, if none were enabled, a full-frame zone was set
    /// up. It returns false when the read failed or the setup request threw.
    /// </summary>
    public bool Initialize()
    {
        try
        {
            GetMDZones(null);
            // A failed read leaves the camera's zones as they are instead of replacing them.
            if (_zonesReadFailed)
                return false;
            // If the camera has no enabled zone, one full-frame zone is switched on. It is stored
            // as fractions, like the zones read in GetMDZones.
            if (_mdZoneDictionary.Count == 0)
            {
                String setMDNohup = String.Format("http://{0}:{1}{2}", _ipAddr, _port,
                        "/SetMotionDetect.cgi?level_sen1=5&md3_ena=0&md2_ena=0&md1_lrc=240&md1_lrr=320&md1_ulc=0&md1_ulr=0&md1_ena=1&md_enable=1");
                HttpDeviceHelper.GetTextWithOptions(_cred, setMDNohup);
                lock (_mdZoneDictionary)
                {
                    // Both ratios are the reference size divided by itself, so the stored zone is
                    // (0, 0, 1, 1).
                    _mdZoneDictionary.Add(1, new MotionRegion6(0,
                        0, GetWidthRatio(MotionRegion6.ReferenceWidth), GetHeightRatio(MotionRegion6.ReferenceHeight)));
                }
            }
            return true;
        }
        catch (Exception ex)
        {
            // Failures in GetMDZones are caught there, so this handler sees errors from the setup
            // request and the add; it logs them with the setup address.
            ErrorLogger.LogError(ex,
                String.Format("http://{0}:{1}{2}", _ipAddr, _port,
                        "/SetMotionDetect.cgi?level_sen1=5&md3_ena=0&md2_ena=0&md1_lrc=240&md1_lrr=320&md1_ulc=0&md1_ulr=0&md1_ena=1&md_enable=1"));
            return false;
        }
    }

    /// <summary>
    /// The response lines are parsed into key=value pairs. Because the last token after the split
    /// is skipped, a response with no line break produces no pairs. A line without '=' or a
    /// repeated key throws, and that is caught below.
    /// </summary>
    private void GetMDZones(object val)
    {
        try
        {
            String getUnitConf = HttpDeviceHelper.GetTextWithOptions(_cred,
                    String.Format("http://{0}:{1}{2}", _ipAddr, _port, "/GetMotionDetect.cgi"));
            getUnitConf = getUnitConf.Replace("<br>", "\n");
            String[] tokens = getUnitConf.Split(new char[] { '\n' });
            Dictionary<string, string> keyValDictionary = new Dictionary<string, string>(tokens.Length - 1);
            for (int ind = 0; ind < tokens.Length - 1; ind++)
            {
                String[] keyVal = tokens[ind].Split(new char[] { '=' });
                keyValDictionary.Add(keyVal[0], keyVal[1]);
            }

            lock (_mdZoneDictionary)
            {
                // The clear and refill happen under one lock, so a reader sees either the old zone
                // set or the new one. If a missing key or a bad number throws partway through the
                // refill, the old set is kept.
                var newZones = new Dictionary<int, MotionRegion6>();
                for (int ind = 1; ind < 4; ind++)
                {
                    // The upper-left values ("_ulr", "_ulc") and lower-right values ("_lrr",
                    // "_lrc") are scaled by width and by height in that order. For example ulr=80,
                    // ulc=60, lrr=240 and lrc=180 give the fractions 0.25, 0.25, 0.75 and 0.75.
                    if (keyValDictionary["md" + ind.ToString() + "_ena"] == "1")
                    {
                        newZones.Add(ind, new MotionRegion6(
                            GetWidthRatio(Double.Parse(keyValDictionary["md" + ind.ToString() + "_ulr"])),
                            GetHeightRatio(Double.Parse(keyValDictionary["md" + ind.ToString() + "_ulc"])),
                            GetWidthRatio(Double.Parse(keyValDictionary["md" + ind.ToString() + "_lrr"])),
                            GetHeightRatio(Double.Parse(keyValDictionary["md" + ind.ToString() + "_lrc"]))));
                    }
                }
                _mdZoneDictionary.Clear();
                foreach (var zone in newZones)
                {
                    _mdZoneDictionary.Add(zone.Key, zone.Value);
                }
            }
            // Cleared only after a full successful refill, so Initialize sees the result of this
            // read alone.
            _zonesReadFailed = false;
        }
        catch (Exception ex)
        {
            _zonesReadFailed = true;
            ErrorLogger.LogError(ex,
                   String.Format("http://{0}:{1}{2}", _ipAddr, _port, "/GetMotionDetect.cgi"));
        }
    }
}

public class CommandPortFinder
{
    readonly ConnectionParameters _conParams;
    const int DefaultDataPort = 5050;
    readonly CgiWebClient _client = new CgiWebClient(false);

    public CommandPortFinder(ConnectionParameters conParams)
    {
        _conParams = conParams;
    }

    /// <summary>
    /// Downloads /Config.html and takes the digits after "CommandPort=". The lookbehind keeps the
    /// key out of the match, so "CommandPort=6001" yields "6001" and then 6001. DefaultDataPort is
    /// passed to StringToInt as the fallback value.
    /// </summary>
    public int ReadCommandPort()
    {
        RequestSettings path = new RequestSettings(_conParams, "/Config.html");
        WebRequest request = WebRequestFactory.CreateGetRequest(path);
        String macInfo = _client.DownloadString(request, null, null, null);
        Match matchRes = Regex.Match(macInfo, "(?<=CommandPort=)(\\d+)");
        int port = Basic.ConvertHelper.StringToInt(matchRes.Value, DefaultDataPort);
        return port;
    }
}
