/*
 * Adapters for one family of network cameras. An HTTP audio receiver reads a WAV header once, then
 * pushes each following chunk, tagged with that format, to a dispatcher. Two pan/tilt controllers
 * turn the signs of the requested directions into CGI requests. Raw H.264 and MJPEG stream
 * providers fetch fixed paths, and an RTSP provider reads its media path from a settings page. A
 * firmware reader and a digital output controller read their values out of device replies with
 * regular expressions.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.IO;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Data;
using Basic.Parsing.TransportLevel;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Utils.Network;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

public class FennoDorAudioProvider : AudioFrameReceiverBase
{
    private WavHeader _g711ACodec;
    private CodecBase _adudioFr;
    private AudioFrameDispatcher _toAudioAssembler;

    public FennoDorAudioProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        // When the address has no IP part, the whole address string is used as the ipAddress.
        ipAddress = AddressParser.GetAddressPart(conParams.Address, AddressPart.IPAddress,
                                                   conParams.Address);
        port = int.Parse(AddressParser.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        auxiliaryText = @"/audio.cgi";
        ContentBase = string.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);
    }

    /// <summary>
    /// Order matters here: the dispatcher is created and subscribed before any data is read. The
    /// WAV header is parsed first, so the format is known before the first payload chunk is pushed.
    /// </summary>
    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        _toAudioAssembler = new AudioFrameDispatcher(ReferencedBytesFactory);
        _toAudioAssembler.FrameReceived += base.PushSecondaryFrame;
        _g711ACodec = new WavHeader();
        _g711ACodec.Parse(networkStream);
        _adudioFr = new PcmAudioFormat((int)_g711ACodec.SampleRate, _g711ACodec.BitsPerSample,
                                       _g711ACodec.ChannelCount, _g711ACodec.BlockAlign,
                                       default(GBitOrder));

        var response = new LegacySimpleLoader(networkStream);
        // Cancellation is only checked between chunks, so a ReadChunk call that is still waiting
        // delays the stop.
        while (!(cancellationToken.IsCancellationRequested))
        {
            var buff = response.ReadChunk();
            ParseMessageReq(buff);
        }
    }


    /// <summary>
    /// Every chunk is pushed with the same format object built from the header; the stream's format
    /// is never read again after the loop starts.
    /// </summary>
    private void ParseMessageReq(ByteDataChunk bd)
    {
        _toAudioAssembler.PushPayload(bd, _adudioFr);
    }

}

public class DLinkPtzController2 : PtzControllerBase, IPtzController
{
    /// <summary>
    /// Values run 0 to 8 in rows from upper-left to lower-right, with Home in the middle; the
    /// number is sent as the PanTiltSingleMove value.
    /// </summary>
    private enum DLink_DCS_5020L_CmdCode
    {
        Right = 5,
        Left = 3,
        Up = 1,
        Down = 7,
        RightUp = 2,
        RightDown = 8,
        LeftUp = 0,
        LeftDown = 6,
        Home = 4
    }

    private const int MaxPresetsNumber = 255;
    private const int Stepper32PerRound = 30;
    private const int StepsPerDegree = 1;

    /// <summary>
    /// Only step moves are offered, in all eight directions; continuous moves are switched off.
    /// </summary>
    public DLinkPtzController2(string ipAddress, string user, string password, Guid ptzUId)
        : base(ipAddress, user, password, ptzUId)
    {
        Capabilities.SupportedStepMoveDirections = PanTiltDirection.Left | PanTiltDirection.DownLeft |
                                                       PanTiltDirection.UpLeft | PanTiltDirection.Right |
                                                       PanTiltDirection.DownRight |
                                                       PanTiltDirection.UpRight | PanTiltDirection.Up |
                                                       PanTiltDirection.Down;
        Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.None;
        Capabilities.HomePositionSupports = true;
        base.InitPresetNames(20);
    }

    /// <summary>
    /// Every command is sent as form text in a POST to /pantiltcontrol.cgi.
    /// </summary>
    private void ExecuteDLinkDCS5020Lcommand(string command)
    {
        string requestUrl = string.Format(
            "http://{0}:{1}{2}", Address, ChannelIndex, @"/pantiltcontrol.cgi");
        HttpDeviceHelper.PostFormText(
            Credentials, requestUrl, command, Encoding.UTF8, false);
    }

    public override string[] GetPresetsNames()
    {
        return PresetNames;
    }

    /// <summary>
    /// Accepts 0 to 254 and sends a one-based number, e.g. preset 0 is sent as
    /// PanTiltPresetPositionMove=1; any other value only logs an error and sends nothing.
    /// </summary>
    public override void SetPresetPosition(int presetPosition)
    {
        if (0 <= presetPosition && presetPosition < MaxPresetsNumber)
        {
            var cmdStr = string.Format("PanTiltPresetPositionMove={0}", presetPosition + 1);
            ExecuteDLinkDCS5020Lcommand(cmdStr);
        }
        else
        {
            ErrorLogger.LogError("Не верный номер пресета {CACCF0A7-ECC2-4C9D-92C0-8D20E4172FC3}");
        }
    }

    /// <summary>
    /// With both angles at zero, GetCommand picks Home (4), and the distances are fixed at 30, so
    /// the request is PanSingleMoveDegree=30&amp;TiltSingleMoveDegree=30&amp;PanTiltSingleMove=4.
    /// </summary>
    public override void MoveToHome()
    {
        string cmdstr = getPtmoveCmdStr(0, 0);
        ExecuteDLinkDCS5020Lcommand(cmdstr);
    }

    /// <summary>
    /// A call with both angles at zero sends the same request as MoveToHome.
    /// </summary>
    public override void StepMove(int panAng, int tiltAng)
    {
        string cmdstr = getPtmoveCmdStr(panAng, tiltAng);
        ExecuteDLinkDCS5020Lcommand(cmdstr);
    }

    private string getPtmoveCmdStr(int panAng, int tiltAng)
    {
        DLink_DCS_5020L_CmdCode command = GetCommand(panAng, tiltAng);

        int panDist;
        int tiltDist;

        if (command == DLink_DCS_5020L_CmdCode.Home)
        {
            // Home uses the full product 1*30 = 30 on both axes instead of scaling the angles.
            panDist = StepsPerDegree*Stepper32PerRound;
            tiltDist = StepsPerDegree*Stepper32PerRound;
        }
        else
        {
            panDist = ScaleSpeed(panAng, StepsPerDegree*Stepper32PerRound, StepsPerDegree, false);
            tiltDist = ScaleSpeed(tiltAng, StepsPerDegree*Stepper32PerRound, StepsPerDegree, false);
        }
        return string.Format("PanSingleMoveDegree={0}&TiltSingleMoveDegree={1}&PanTiltSingleMove={2}",
                             panDist, tiltDist, (int) command);
    }

    /// <summary>
    /// Only the signs of the angles matter, e.g. pan 5 and tilt -3 give RightDown (8); zero on both
    /// axes falls through to Home.
    /// </summary>
    private DLink_DCS_5020L_CmdCode GetCommand(int panAng, int tiltAng)
    {
        DLink_DCS_5020L_CmdCode cmdCode;
        if (panAng > 0 && tiltAng > 0)
            cmdCode = DLink_DCS_5020L_CmdCode.RightUp;
        else if (panAng > 0 && tiltAng < 0)
            cmdCode = DLink_DCS_5020L_CmdCode.RightDown;
        else if (panAng < 0 && tiltAng > 0)
            cmdCode = DLink_DCS_5020L_CmdCode.LeftUp;
        else if (panAng < 0 && tiltAng < 0)
            cmdCode = DLink_DCS_5020L_CmdCode.LeftDown;
        else if (panAng > 0 && tiltAng == 0)
            cmdCode = DLink_DCS_5020L_CmdCode.Right;
        else if (panAng < 0 && tiltAng == 0)
            cmdCode = DLink_DCS_5020L_CmdCode.Left;
        else if (panAng == 0 && tiltAng > 0)
            cmdCode = DLink_DCS_5020L_CmdCode.Up;
        else if (panAng == 0 && tiltAng < 0)
            cmdCode = DLink_DCS_5020L_CmdCode.Down;
        else
            cmdCode = DLink_DCS_5020L_CmdCode.Home;
        return cmdCode;
    }
}

internal class RawVideoProvider : VideoStreamDecoder
{
    public RawVideoProvider(IBytesMemoryManager bytesMemoryManager) : base(bytesMemoryManager)
    {
    }

    /// <summary>
    /// The timecode flag is ignored; every call returns a frame builder with the extra slice-type
    /// check below.
    /// </summary>
    protected override H264FrameBuilder CreateH264Decoder(bool isNeedTimecode)
    {
        return new VideoFrameFilter(MemoryManager);
    }
}

public class VideoFrameFilter : H264FrameBuilder
{
    private const int maxMarkerSegmentSize = 6;

    public VideoFrameFilter(IBytesMemoryManager КБайтовыйМенеджерПамяти) : base(КБайтовыйМенеджерПамяти)
    {
    }

    /// <summary>
    /// Accepts a segment only if the base check passes and the value is not 6.
    /// </summary>
    protected override bool IsValidSliceType(int markerSegment)
    {
        return base.IsValidSliceType(markerSegment) && markerSegment != maxMarkerSegmentSize;
    }
}

public class H264StreamProvider8 : ConnectionProviderBase
{
    private readonly VideoCodec2 _nalUnitValidator;
    private VideoStreamDecoder _videoFrameSource;

    /// <summary>
    /// NAL unit validation is off unless the "usenalunitvalidation" parameter turns it on.
    /// </summary>
    public H264StreamProvider8(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        var isUnitTypeValidationEnabled = base.GetAdditionalParam("usenalunitvalidation", false);
        _nalUnitValidator = new H264VideoCodec(isUnitTypeValidationEnabled);
    }

    protected override string GetMediaPath()
    {
        return "/dgh264.raw";
    }

    /// <summary>
    /// Frames decoded by RawVideoProvider go straight to PushFrame. Each chunk read from the
    /// connection is submitted with the shared validator, and the cancellation token is passed into
    /// each read.
    /// </summary>
    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        _videoFrameSource = new RawVideoProvider(memoryManager);
        _videoFrameSource.FrameReceived += base.PushFrame;
        var chunkReader = frameAssembler.CreateParser<PatternParser2>(frameSource);
        while (!(cancellationToken.IsCancellationRequested))
        {
            var socketBytesRcvd = chunkReader.ReadChunk(cancellationToken);
            _videoFrameSource.Submit(socketBytesRcvd, true, _nalUnitValidator);
        }
    }

    /// <summary>
    /// The builder's start code serves as both the opening and the closing pattern, with
    /// IncomingBorder.First, over the HTTP response stream.
    /// </summary>
    protected override TransportPattern CreateRtpParser()
    {
        return new PatternParser3(streamClient.ResponseStream,
                                         H264FrameBuilder.StartCode,
                                         H264FrameBuilder.StartCode,
                                         IncomingBorder.First);
    }
}

internal class MjpegStreamProvider11 : MjpegStream6
{
    public MjpegStreamProvider11(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // The parser is set to split the HTTP body by its multipart boundary.
        buffer.ParserMode = HttpParserMode.Boundary;
    }

    protected override string GetMediaPath()
    {
        return @"/mjpeg.cgi";
    }
}

public class FirmwareVersionReader2 : CapabilitiesProviderBase
{
    /// <summary>
    /// With Multiline, $ ends the match at the end of the line, so the lazy group takes the rest of
    /// the FirmwareVersion= line.
    /// </summary>
    private readonly Regex _versionRegex =
        new Regex("FirmwareVersion=(?<version>.*?)$",
                  RegexOptions.Multiline | RegexOptions.IgnoreCase);

    public FirmwareVersionReader2(ConnectionParameters connectionParameters)
        : base(connectionParameters)
    {
    }

    /// <summary>
    /// Begin and End form a pair: this one starts a GET for /isystem.cgi, and EndGetCapabilities
    /// must receive the returned result to read the reply.
    /// </summary>
    public override IAsyncResult BeginGetCapabilities(AsyncCallback asyncCallback, object state)
    {
        var cgiRequest = new RequestSettings(ConnectionParameters, "/isystem.cgi");
        var request = WebRequestFactory.CreateGetRequest(cgiRequest);

        var downloadState = request.AsyncGetReadableStream(null, asyncCallback, state);
        return downloadState;
    }

    /// <summary>
    /// The reply is HTML-decoded before matching, so encoded characters do not break the pattern.
    /// When no line matches, the group value is empty, and that value is still passed on.
    /// </summary>
    public override DeviceCapabilities EndGetCapabilities(IAsyncResult asyncResult)
    {
        var content = asyncResult.ReadResponseAsUtf8String();

        content = ResponseDecoder.HtmlDecode(content);
        var versionStr = _versionRegex.Match(content).Groups["version"].Value;
        var result = new DeviceCapabilities(versionStr);

        return result;
    }
}

internal class MediaPathStreamProvider : RtspFrameProvider
{
    private readonly CgiWebClient _requestSender;

    public MediaPathStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams,
                                                                                                         subParams)
    {
        _requestSender = new CgiWebClient();
    }

    /// <summary>
    /// The RTSP port is always 554, whatever port the connection address holds.
    /// </summary>
    protected override int GetTcpPort()
    {
        return 554;
    }

    /// <summary>
    /// Fetches /setup_network.htm on every call. The default stream type picks entry 1 and any
    /// other picks entry 2. For example "raccessName2","554","0","live2.sdp" gives "/live2.sdp";
    /// with no match, null is returned.
    /// </summary>
    protected override string GetMediaPath()
    {
        const string uriResource = "/setup_network.htm";
        var content = HttpRequestExecutor.ExecuteGetRequest(_requestSender, conParams, uriResource);
        var streamNumber = (subParams.StreamType == default(StreamTypes)) ? 1 : 2;
        var mPathMatch = Regex.Match(content,
                                     $"\"raccessName{streamNumber}\",\"\\d+\",\"\\d+\",\"(?<mediaPath>[^\"]+)\"",
                                     RegexOptions.IgnoreCase);

        string result = null;
        if (mPathMatch.Success)
            result = "/" + mPathMatch.Groups["mediaPath"].Value;

        return result;
    }
}

internal class VbPtzController : PtzControllerBase
{
    private const int MaxPresetsCount = 20;
    /// <summary>
    /// Filled by GetPresetsNames and read by SetPresetPosition. Until the names are fetched, every
    /// slot holds 0.
    /// </summary>
    private int[] presetIndexes = new int[MaxPresetsCount];

    public VbPtzController(ConnectionParameters conParams) : base(conParams)
    {
    }

    /// <summary>
    /// Sets continuous moves in all eight directions plus home and zoom; step moves are not set
    /// here.
    /// </summary>
    public override void Reinitialization()
    {
        Capabilities.HomePositionSupports = true;
        Capabilities.ContiniousZoomSupports = true;
        Capabilities.ZoomSupports = true;
        Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.Left | PanTiltDirection.DownLeft |
                                                             PanTiltDirection.UpLeft | PanTiltDirection.Right |
                                                             PanTiltDirection.DownRight |
                                                             PanTiltDirection.UpRight | PanTiltDirection.Up |
                                                             PanTiltDirection.Down;
    }

    /// <summary>
    /// Singleline lets .* cross line breaks between the two GV(...) strings. Both are split on
    /// semicolons, and null is returned when either is missing.
    /// </summary>
    public override string[] GetPresetsNames()
    {
        const string serviceUri = "/setup_preset_position.htm";
        var content = HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, serviceUri);
        var mPathMatch = Regex.Match(content,
                                     "presetnameStr\\s=\\sGV\\(\"(?<presetNames>[^\"]+).*" +
                                     "presetindexStr\\s=\\sGV\\(\"(?<presetIndexes>[^\"]+)\"",
                                     RegexOptions.Singleline);
        if (!mPathMatch.Success)
            return null;

        var slpitIndexes = mPathMatch.Groups["presetIndexes"].Value.Split(';');
        // Indexes are stored zero-based, e.g. "1;3" becomes 0 and 2. The array has 20 slots, so
        // the page must list at most 20 indexes, and an empty entry makes int.Parse throw.
        for (int i = 0; i < slpitIndexes.Length; i++)
            presetIndexes[i] = int.Parse(slpitIndexes[i]) - 1;

        var listPresetNames = mPathMatch.Groups["presetNames"].Value;

        var presetNamesSplitted = listPresetNames.Split(';');

        return presetNamesSplitted;
    }

    /// <summary>
    /// Relies on GetPresetsNames having filled presetIndexes; presetNum must be 0 to 19.
    /// </summary>
    public override void SetPresetPosition(int presetNum)
    {
        const long basePresetCommand = 0xFF010007000109;
        const int xValDeltaInc = 0x0101;

        // Each index step adds 0x0101 to the base. Index 0 gives "ff010007000109" and index 1
        // gives "ff01000700020a", since Convert.ToString with base 16 writes lowercase hex.
        var ptCodePreset = basePresetCommand + presetIndexes[presetNum]*xValDeltaInc;
        var vsPtPresetCode = Convert.ToString(ptCodePreset, 16);

        var utiResource = $"/vb.htm?language=ie&ipncptz={vsPtPresetCode}%1";

        HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, utiResource);
    }

    public override void MoveToHome()
    {
        const string utiResource = "/vb.htm?language=ie&ipncptz=ff01000700222a%1";
        HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, utiResource);
    }

    /// <summary>
    /// Each sign combination has its own fixed code. With both directions zero no branch matches,
    /// ptaCode stays null, and the request carries an empty ipncptz value.
    /// </summary>
    protected override void MoveContinuous(int directionX, int directionY)
    {
        string ptaCode = null;

        if (directionX > 0 && directionY == 0)
        {
            ptaCode = "ff0100021a001d";
        }
        else if (directionX < 0 && directionY == 0)
            ptaCode = "ff0100041a001f";
        else if (directionX == 0 && directionY > 0)
            ptaCode = "ff010008001a23";
        else if (directionX == 0 && directionY < 0)
            ptaCode = "ff010010001a2b";
        else if (directionX > 0 && directionY > 0)
            ptaCode = "ff01000a1a1a3f";
        else if (directionX > 0 && directionY < 0)
            ptaCode = "ff0100121a1a47";
        else if (directionX < 0 && directionY < 0)
            ptaCode = "ff0100141a1a49";
        else if (directionX < 0 && directionY > 0)
            ptaCode = "ff01000c1a1a41";

        var utiResource = $"/vb.htm?language=ie&ipncptz={ptaCode}%1";

        HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, utiResource);
    }

    /// <summary>
    /// The stop request uses the rs485output parameter, not ipncptz like the other commands.
    /// </summary>
    public override void Stop()
    {
        const string utiResource = "/vb.htm?language=ie&rs485output=ff010000000001";
        HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, utiResource);
    }

    protected override void ZoomInContinuous(int speed)
    {
        const string utiResource = "/vb.htm?language=ie&ipncptz=ff010020000021%1";
        HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, utiResource);
    }

    protected override void ZoomOutContinuous(int speed)
    {
        const string utiResource = "/vb.htm?language=ie&ipncptz=ff010040000041%1";
        HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, utiResource);
    }
}

internal class FennoDorIOController : DigitalOutputsControllerBase
{
    public FennoDorIOController(ConnectionParameters conParams) : base(conParams)
    {
    }

    public override void Reinitialization()
    {
        Capabilities.OutputsStatesRequestSupported = true;
    }

    /// <summary>
    /// Port numbers are zero-based here and one-based on the device, e.g. port 0 at level 1 sends
    /// giooutalwayson=1:1.
    /// </summary>
    public override void SetOutput(int portNum, int lvl)
    {
        var utiResource = $"/vb.htm?giooutalwayson={portNum + 1}:{lvl}";
        HttpRequestExecutor.ExecuteGetRequest(CommandExecutor, ConParams, utiResource);
    }

    /// <summary>
    /// Each call fetches the status from the device and reports a single output built from it.
    /// </summary>
    public override List<DigitalPort> GetOutputsStates()
    {
        const string utiResource = "/vb.htm?getdlinkalarmstatus";
        var content = HttpRequestExecutor.ExecuteGetRequest(CommandExecutor, ConParams, utiResource);
        var num = InterpretGetStatus(content);

        return CreateOutputsPortsStatusesFromNum(num);
    }

    /// <summary>
    /// Skips the two digits after the equals sign and reads the third, e.g.
    /// "getdlinkalarmstatus=001" gives 1. A reply that does not match gives 0, so every port is
    /// reported at bit value 0.
    /// </summary>
    internal static int InterpretGetStatus(string str)
    {
        var mPathMatch = plusRegex.Match(str);
        if (!mPathMatch.Success)
            return 0;

        return int.Parse(mPathMatch.Groups["alarmStatus"].Value);
    }

    /// <summary>
    /// Only bit 0 is read, and it is reported as port 0; higher bits of the status are not used.
    /// </summary>
    private List<DigitalPort> CreateOutputsPortsStatusesFromNum(int num)
    {
        var result = new List<DigitalPort>();
        var portStatus1 = ByteArrayExtentions.GetBit(num, 0);

        var portPortNum1 = 0;
        var calculatedDigitalPort = new DigitalPort(portPortNum1, portStatus1);
        result.Add(calculatedDigitalPort);
        return result;
    }

    private static readonly Regex plusRegex = new Regex("getdlinkalarmstatus=\\d{2}(?<alarmStatus>\\d)",
                                                        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
}
