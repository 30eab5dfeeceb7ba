/*
 * Connects the application to one family of network cameras over HTTP and UDP. CameraFrameProvider
 * finds the host and port from the connection address and asks the camera which port carries
 * video. Its static routine sends resolution, compression and frame-rate settings as CGI GET
 * requests. MultipartStreamReader fills a shared buffer from a stream, cuts it into parts using a
 * fixed-size header that gives each part's length and type, and passes each payload to the
 * handlers whose names include that type. AudioFrameProvider reads the audio sample rate before
 * streaming and sends each content part to the video or audio sink by its content type.
 * DigitalOutputsController sets and reads one output value through CGI queries, and
 * MelradexDeviceFinder broadcasts a fixed UDP packet and turns replies that carry a model code
 * into device records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;

using Basic.Device.Alarm.DigitalOutputs;
using Basic.Device.Video;
using Basic.Utils.Network;
using Basic.Utils.String;
using Basic.Data;

using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.IpDevices.IO;
using Gardalor.IpDevices.Discovery;

#region Midedor
#region Midedor Connector

/// <summary>
/// Class for working with cameras by Midedor
/// </summary>
public class CameraFrameProvider : SplittingSourceBase
{
    #region Constructors

    /// <summary>
    /// Created a new instance of CameraFrameProvider
    /// </summary>
    public CameraFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // host keeps only the address part of conParams.Address, with the whole Address string
        // passed as the third argument, and the HTTP requests below combine it with the port
        // field.
        host = NetworkAddressHelper.ParseAsNetworkAddress(conParams.Address, AddressPart.Address, conParams.Address);
    }
    #endregion Constructors

    #region Overrides

    protected override bool _QueryPort(CancellationToken cancelToken)
    {
        // The port is taken from the address first (with "80" as the default) because
        // QueryDataPort builds its request URL from the port field. The next line then replaces it
        // with the data port the camera reports.
        port = int.Parse(NetworkAddressHelper.ParseAsNetworkAddress(conParams.Address, AddressPart.Port, "80"));
        // int.Parse throws FormatException if the camera's reply does not give a numeric value, so
        // a bad reply stops the port query.
        port = int.Parse(QueryDataPort());
        return base._QueryPort(cancelToken);
    }

    protected override string QueryDataPort()
    {
        // Asks the system CGI for PORT_VIDEO over the HTTP port currently held in port, using the
        // instance's CameraCredentials.
        var rs = CameraHttpClient3.DownloadString(CameraCredentials,
                string.Format("http://{0}:{1}/cgi-bin/cmd/system?PORT_VIDEO", host, port));

        Logger.Debug("Defining the data port." + Environment.NewLine +
                "Request: " + string.Format("http://{0}:{1}/cgi-bin/cmd/system?PORT_VIDEO", host, port) + Environment.NewLine +
                "Answer: " + rs);

        // The reply is split at "=" and the value is expected between single quotes, in the form
        // name='value'. The extracted string is returned unparsed to _QueryPort.
        return ResponseParser.GetValueOf(rs, "=", new char[] { '\'' }, new char[] { '\'' });
    }

    protected override string GetAlternateStreamUrl()
    {
        // null means no alternate stream URL is offered for these cameras.
        return null;
    }

    /// <summary>
    /// Static, so it builds its own credentials, address and port from conParams instead of using
    /// instance fields. It sends one GET per setting group that the camera is not asked to keep,
    /// and it logs each reply without checking it.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {

    
        NetworkCredential myAccout = new NetworkCredential(conParams.Login, conParams.Password);
        
        string addr = NetworkAddressHelper.ParseAsNetworkAddress(conParams.Address, AddressPart.Address, conParams.Address);
        // Same address parsing as the constructor and _QueryPort: port 80 unless the address names
        // one; a non-numeric port throws FormatException.
        int port = int.Parse(NetworkAddressHelper.ParseAsNetworkAddress(conParams.Address, AddressPart.Port, "80"));

        // Resolution settings
        if (!subParams.IsUsingCamResolutionSetting)
        {

            // MJPEG resolution goes to the encoder CGI and MPEG4 to the mpeg4 CGI; other formats
            // send no resolution request.
            if (subParams.StreamFormat == VideoStreamFormats.Mjpeg)
            {
                // Substring(3) drops the first three characters of the formatted resolution and
                // the query prefixes "N" to the rest. A formatted string shorter than three
                // characters throws ArgumentOutOfRangeException.
                var rs = CameraHttpClient3.DownloadString(myAccout, string.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_RESOLUTION=N{2}", addr, port, ResolutionFormatter.Format(subParams.VideoResolution).Substring(3)));
                Logger.Debug("Changing MJPEG Permissions: " + Environment.NewLine +
                    "Request: " + string.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_RESOLUTION=N{2}", addr, port, ResolutionFormatter.Format(subParams.VideoResolution).Substring(3)) + Environment.NewLine +
                    "Answer: " + rs);
            }
            else if (subParams.StreamFormat == VideoStreamFormats.Mpeg4)
            {

                var rs = CameraHttpClient3.DownloadString(myAccout, string.Format("http://{0}:{1}/cgi-bin/cmd/mpeg4?VIDEO_RESOLUTION=N{2}", addr, port, ResolutionFormatter.Format(subParams.VideoResolution).Substring(3)));
                Logger.Debug("MPEG4 permissions change: " + Environment.NewLine +
                    "Request: " + string.Format("http://{0}:{1}/cgi-bin/cmd/mpeg4?VIDEO_RESOLUTION=N{2}", addr, port, ResolutionFormatter.Format(subParams.VideoResolution).Substring(3)) + Environment.NewLine +
                    "Answer: " + rs);
            }
        }

        // Compression settings
        if (!subParams.IsUsingCamCompressionSetting)
        {

            // The non-zero check guards the integer division 10 / CompressionLevel below. With
            // level 0 and MJPEG, none of the branches match, so no compression request is sent.
            if (subParams.StreamFormat == VideoStreamFormats.Mjpeg && subParams.CompressionLevel != 0)
            {
                // Integer division turns the level into an MJPEG quality: level 1 gives 10, 3
                // gives 3, 4 gives 2, 6 through 10 give 1, and levels above 10 give 0.
                var rs = CameraHttpClient3.DownloadString(myAccout, string.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_MJPEG_QUALITY={2}", addr, port, 10 / subParams.CompressionLevel));
                Logger.Debug("Shift compressions of MJPEG: " + Environment.NewLine +
                    "Request: " + string.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_MJPEG_QUALITY={2}", addr, port, 10 / subParams.CompressionLevel) + Environment.NewLine +
                    "Answer: " + rs);
            }
            else if (subParams.StreamFormat == VideoStreamFormats.Mpeg4)
            {
                // Maps the numeric level to a named quality: 1 is HIGH, 2–4 MIDDLE, 5–7 LOW, and
                // anything else, including 0, negatives and values above 7, is NONE. For example,
                // level 6 gives LOW.
                string qualLevel = "";
                if (subParams.CompressionLevel == 1)
                {
                    qualLevel = "HIGH";
                }
                else if (subParams.CompressionLevel >= 2 && subParams.CompressionLevel <= 4)
                {
                    qualLevel = "MIDDLE";
                }
                else if (subParams.CompressionLevel >= 5 && subParams.CompressionLevel <= 7)
                {
                    qualLevel = "LOW";
                }
                else
                {
                    qualLevel = "NONE";
                }

                var rs = CameraHttpClient3.DownloadString(myAccout, string.Format("http://{0}:{1}/cgi-bin/cmd/mpeg4?VIDEO_MPEG4_QUALITY={2}", addr, port, qualLevel));
                Logger.Debug("Shift compressions of MPEG4: " + Environment.NewLine +
                    "Request: " + string.Format("http://{0}:{1}/cgi-bin/cmd/mpeg4?VIDEO_MPEG4_QUALITY={2}", addr, port, qualLevel) + Environment.NewLine +
                    "Answer: " + rs);
            }
            else if (subParams.StreamFormat == VideoStreamFormats.Mpeg4_AVC)
            {
                // Same level-to-name mapping as the MPEG4 branch, but the result is sent to the
                // encoder CGI as VIDEO_H264_QUALITY.
                string qualLevel = "";
                if (subParams.CompressionLevel == 1)
                {
                    qualLevel = "HIGH";
                }
                else if (subParams.CompressionLevel >= 2 && subParams.CompressionLevel <= 4)
                {
                    qualLevel = "MIDDLE";
                }
                else if (subParams.CompressionLevel >= 5 && subParams.CompressionLevel <= 7)
                {
                    qualLevel = "LOW";
                }
                else
                {
                    qualLevel = "NONE";
                }

                var rs = CameraHttpClient3.DownloadString(myAccout, string.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_H264_QUALITY={2}", addr, port, qualLevel));
                Logger.Debug("Shift compressions of H264: " + Environment.NewLine +
                    "Request: " + string.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_H264_QUALITY={2}", addr, port, qualLevel) + Environment.NewLine +
                    "Answer: " + rs);
            }
        }

        // Frame rate settings
        if (!subParams.IsUsingCamFrameRateSetting)
        {

            if (subParams.StreamFormat == VideoStreamFormats.Mjpeg)
            {
                // LiveFrameRate is written into the query as its default string form, with no
                // range check.
                var rs = CameraHttpClient3.DownloadString(myAccout, string.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_FPS_NUM={2}", addr, port, subParams.LiveFrameRate));
                Logger.Debug("Fps shift on MJPEG: " + Environment.NewLine +
                    "Request: " + string.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_FPS_NUM={2}", addr, port, subParams.LiveFrameRate) + Environment.NewLine +
                    "Answer: " + rs);
            }
            else if (subParams.StreamFormat == VideoStreamFormats.Mpeg4)
            {

                var rs = CameraHttpClient3.DownloadString(myAccout, string.Format("http://{0}:{1}/cgi-bin/cmd/mpeg4?VIDEO_FPS_NUM={2}", addr, port, subParams.LiveFrameRate));
                Logger.Debug("Change FPS of MPEG4: " + Environment.NewLine +
                    "Request: " + string.Format("http://{0}:{1}/cgi-bin/cmd/mpeg4?VIDEO_FPS_NUM={2}", addr, port, subParams.LiveFrameRate) + Environment.NewLine +
                    "Answer: " + rs);
            }
        }

        if (!subParams.IsUsingCamFrameRateSetting)
        {

            if (subParams.StreamFormat == VideoStreamFormats.Mjpeg)
            {
                var rs = CameraHttpClient3.DownloadString(myAccout, string.Format("http://{0}:{1}/cgi-bin/cmd/encoder?VIDEO_FPS_NUM={2}", addr, port, subParams.LiveFrameRate));
            }
            else if (subParams.StreamFormat == VideoStreamFormats.Mpeg4)
            {

                var rs = CameraHttpClient3.DownloadString(myAccout, string.Format("http://{0}:{1}/cgi-bin/cmd/mpeg4?VIDEO_FPS_NUM={2}", addr, port, subParams.LiveFrameRate));
            }
        }
    }             
    #endregion Overrides          
}

#endregion Midedor Connector

#region Stream Processing Midedor

/// <summary>
/// Handler frames and separate flow in it
/// for Midedor cameras
/// </summary>
public class MultipartStreamReader : StreamForProcessing
{
    /// <summary>
    /// Handlers are checked in list order for every part, and one part can reach several handlers.
    /// </summary>
    private List<PartHandler> m_streamHandlers;

    #region Constructors

    /// <summary>
    /// Initializes a new instance of MultipartStreamReader
    /// </summary>
    public MultipartStreamReader(Stream inputStream, List<PartHandler> boundariesHandlers) : base(inputStream)
    {
        // The list reference is stored, not copied, so later changes the caller makes to it are
        // seen while reading.
        m_streamHandlers = boundariesHandlers; 
        // The outer loop waits until at least one full part header is buffered before parsing.
        m_maxAmountByte = PartHeader.HeaderSize;
    }
    #endregion Constructors

    #region Overrides
    /// <summary>
    /// Method for handling incoming HTTP headers
    /// From the streaming server  -
    /// divides the stream into image-chunk and-chunk audio
    /// </summary>
    public void ReadFrames(CancellationToken cancelToken)
    {
        int count = 0;
        // Each read appends at m_bytesRead. The loop ends when Read returns 0 at end of stream, or
        // when cancellation is seen. Cancellation is checked only after a read returns, so a
        // blocking read is not interrupted.
        while ((count = m_inputStream.Read(m_dataBuffer, m_bytesRead, m_maximumBuffer)) > 0 && !cancelToken.IsCancellationRequested)
        {
            m_bytesRead += count;
            // Unparsed data lies between m_bytesStart and m_bytesRead; m_BytesInBuffer is their
            // difference.
            m_BytesInBuffer = m_bytesRead - m_bytesStart;
            if (count <= 0)
                throw new Exception("Error reading from socket 1");

            if (m_BytesInBuffer < m_maxAmountByte)
                continue;

            // Parses as many parts as the buffered data allows before the next outer read.
            while (m_BytesInBuffer >= m_maxAmountByte)
            {
                // The header at m_bytesStart gives the payload length (BoundaryLength) and the
                // part type.
                PartHeader boundaryData = new PartHeader(m_dataBuffer, m_bytesStart, PartHeader.HeaderSize);

                // Keeps reading until the header and its whole payload are buffered. For example,
                // a header of H bytes with BoundaryLength 500 needs H + 500 buffered bytes.
                while (m_BytesInBuffer < PartHeader.HeaderSize + boundaryData.BoundaryLength)
                {
                    //If you're close to the end of the buffer, we take the remnants at start
                    if ((m_bufferLength - m_bytesRead) < m_maximumBuffer)
                    {
                        // When the space left after m_bytesRead is smaller than one read, the
                        // unparsed bytes are moved to index 0 so the next read has room.
                        Buffer.BlockCopy(m_dataBuffer, m_bytesStart, m_dataBuffer, 0, m_BytesInBuffer);
                        m_bytesStart = 0;
                        m_bytesRead = m_BytesInBuffer;
                    }

                    _RetriveBufferSizeAdjustments(m_maximumBuffer);
                    count = m_inputStream.Read(m_dataBuffer, m_bytesRead, m_maximumBuffer);
                    m_bytesRead += count;
                    m_BytesInBuffer = m_bytesRead - m_bytesStart;
                    // A read of zero bytes here throws, because the part that was started can no
                    // longer be completed.
                    if (count <= 0)
                        throw new Exception("Error reading from socket 2");
                }

                // Skips past the header and payload, so the payload now ends at m_bytesStart and
                // starts at m_bytesStart - BoundaryLength.
                m_bytesStart += PartHeader.HeaderSize + boundaryData.BoundaryLength;
                m_BytesInBuffer = m_bytesRead - m_bytesStart;

                foreach (PartHandler handle in m_streamHandlers)
                {
                    // The part type's string form is matched against each handler's NameSplitter
                    // with Contains.
                    if (handle.NameSplitter.Contains(boundaryData.type.ToString()))
                    {
                        // The first OffsetSplitter bytes of the payload are skipped. With
                        // BoundaryLength 500 and OffsetSplitter 12, 488 bytes are copied. An
                        // offset larger than the length makes a negative size and throws
                        // OverflowException.
                        byte[] sourceData = new byte[boundaryData.BoundaryLength - handle.OffsetSplitter];
                        Buffer.BlockCopy(m_dataBuffer, m_bytesStart - boundaryData.BoundaryLength + handle.OffsetSplitter , sourceData, 0, sourceData.Length);
                        // Handlers get their own copy, since the buffer is reused. They run on the
                        // reading thread before parsing continues.
                        handle.OnChunkFoundMethod(sourceData);
                    }
                }
            }

            // Drop cache
            if (m_BytesInBuffer != 0)
                Buffer.BlockCopy(m_dataBuffer, m_bytesStart, m_dataBuffer, 0, m_BytesInBuffer);
            // Any partial part left over has been moved to the front, so the next read appends
            // right after it.
            m_bytesStart = 0;
            m_bytesRead = m_BytesInBuffer;

            _RetriveBufferSizeAdjustments(m_maximumBuffer);
        }
    }
    #endregion Overrides
}

#endregion Stream Processing Midedor

#region Audio Frame Provider

internal class AudioFrameProvider : ArchivePlaybackStreamBase
{
    /// <summary>
    /// Shared between _QueryPort, which sets the sample rate, and ProcessContent, which passes it
    /// with every audio chunk; the rate must be queried before audio arrives.
    /// </summary>
    private readonly AudioSampleSettings m_audioSettings = new AudioSampleSettings();

    #region Constructors

    public AudioFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }
    #endregion Constructors

    #region Overrides

    protected override bool _QueryPort(CancellationToken cancelToken)
    {
        // Port 80 is set as the default before the base port query runs.
        base._SetDefaultPort(80);
        // The sample rate is queried only when sound is enabled; otherwise the settings keep their
        // initial values.
        if (conParams.IsSoundOn)
        {
            CgiCommandExecutor2 executor = new CgiCommandExecutor2(false);
            RequestSettings request = new RequestSettings(base.ConParams, "/audio_get.htm");
            WebRequest webRequest = WebRequestFactory.CreateGetRequest(request);
            string answer = executor.DownloadStringToBuffer(webRequest, null, null, null);

            int sampleRateIndex = 0;
            if (!string.IsNullOrEmpty(answer))
            {
                // A lookbehind takes the digits after "samplerate="; for example, "samplerate=1"
                // gives index 1.
                Match m = Regex.Match(answer, @"(?<=samplerate=)\d+");
                if (m.Success)
                    sampleRateIndex = int.Parse(m.Value);
            }

            // Index 0, an empty reply or no match gives 8000 Hz; any non-zero index gives 16000
            // Hz.
            m_audioSettings.SampleRate = sampleRateIndex == 0 ? 8000 : 16000;
        }
        return base._QueryPort(cancelToken);
    }

    protected override void ProcessContent(ByteDataChunk chunk, string contentType, Dictionary<string, string> headers)
    {
        // Image parts are checked first and return early, so a content type that contains both
        // words is handled as video.
        if (contentType.IndexOf("image", StringComparison.InvariantCultureIgnoreCase) != -1)
        {
            FrameDispatcher.Dispatch(chunk, true, FrameReceived);
            return;
        }

        // Audio is pushed only while sound is on; parts whose content type is neither image nor
        // audio are dropped.
        if (conParams.IsSoundOn && contentType.IndexOf("audio", StringComparison.InvariantCultureIgnoreCase) != -1)
            AudioFrameSink.Push(chunk, m_audioSettings);
    }

    protected override string GetStreamPath()
    {
        // The main stream uses stream1; every other stream type falls through to stream2.
        if (subParams.StreamType == StreamTypes.Main)
            return "/live/stream1.cgi";

        return "/live/stream2.cgi";
    }
    #endregion Overrides
}

#endregion Audio Frame Provider

#region IO

internal class DigitalOutputsController : AlarmControllerBase 
{
    /// <summary>
    /// {0} is replaced with the requested output value in decimal.
    /// </summary>
    const string m_strQuery = "/vb.htm?setgioouttype={0}";
	
    #region Constructors

    /// <summary>
    /// Create new instance of DigitalOutputsController
    /// </summary>
    public DigitalOutputsController(ConnectionParameters conParams) : base(conParams)
    {
    
    }
    #endregion Constructors

    #region Overrides

    public override void EnableOutputStateRequests()
    {
        // Marks state reading as supported, which GetOutputsStates provides.
        OutputCapabilities.OutputsStatesRequestSupported = true;
    }

    public override void SetOutputState(int port, int data)
    {
        string url = string.Format(m_strQuery, data);
        RequestSettings request = new RequestSettings(ConParams, url);
        WebRequest myRequest = WebRequestFactory.CreateGetRequest(request);

        string answer = HttpResponseReader.DownloadStringToBuffer(myRequest, null, null, null);
        // Success requires the text "OK" anywhere in the reply, in any case; an empty or null
        // reply also throws.
        if (string.IsNullOrEmpty(answer) || answer.IndexOf("OK", StringComparison.InvariantCultureIgnoreCase) == -1)      
            throw new DigitalOutputsControllerException("Unsuccessful attempt to change the state of digital output");     
    }

    public override List<DigitalPort> GetOutputsStates()
    {     
        RequestSettings request = new RequestSettings(ConParams, "/dio_get.htm?gioouttype");
        WebRequest rq = WebRequestFactory.CreateGetRequest(request);

        string data = HttpResponseReader.DownloadStringToBuffer(rq, null, null, null);
        if (string.IsNullOrEmpty(data))
            throw new DigitalOutputsControllerException("Incorrect camera response when trying to obtain digital output states");

        // Takes the digits after "gioouttype=" and treats them as the output value.
        Match m = Regex.Match(data, @"(?<=gioouttype=)(\d+)");
        if (! m.Success)
            throw new DigitalOutputsControllerException("Failed to paint the response of the camera and get the states of digital outputs ");

        // Returns a single port, numbered 0, that holds the parsed value.
        List<DigitalPort> portsStates = new List<DigitalPort>() { new DigitalPort(0, int.Parse(m.Value)) };
        return portsStates;
    }        
    #endregion Overrides
}

#endregion IO
#region Device Finder

internal class MelradexDeviceFinder : DeviceDiscoveryBase
{       
    #region Overrides

    /// <summary>
    /// UDP packet broadcast to look for cameras on the local network
    /// </summary>
    private static readonly byte[] _DeviceSearchPacket = new byte[] { 0x54, 0x56, 0x53, 0x53, 0x43, 0x00, 0x00, 0x00, 0x01, 0x0A, 0x01, 0x00, 0x12, 0x34, 0x00, 0x00, 0x00, 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    
    protected override void CreateSocket()
    {
        // The socket uses port 63096, the same port the search packet is broadcast to.
        discoverySocket = SocketFactory2.Create(null, 63096, false, true, false, true);
    }

    public override string DiscoveryName { get { return "Melradex_DeviceFinder"; } }

    protected override string GetErrorMessage { get { return "Error searching for devices using Melradex DeviceFinder {0CAB70D5-E7EC-4058-8FAA-2A6E4E65C8A6}"; } }

    protected override DeviceInformation _ProcessInputData(IPEndPoint ipEndPoint, byte[] inputData)
    {
        DeviceInformation devInfo = null;
        System.Net.IPAddress deviceAdress = ipEndPoint.Address;

        // The reply is decoded as UTF-8 and searched for "STC-IPM" followed by digits. Regex.Match
        // gives an empty Value when there is no match, so the method returns null and the reply is
        // ignored.
        string response = Encoding.UTF8.GetString(inputData);
        string deviceType = Regex.Match(response, @"STC-IPM\d+").Value;
        if (! string.IsNullOrEmpty(deviceType))
        {
            // Brand and model are fixed strings whatever code matched; the IP address comes from
            // the sender's endpoint.
            devInfo = new DeviceInformation()
            {
                BrandName = "Melradex",
                ModelName = "Opti Series",
                IpAddress = deviceAdress.ToString()
            };
        }

        return devInfo;
    }

    protected override byte[] GetRequestPayload { get { return _DeviceSearchPacket; } }

    protected override void SendRequest(byte[] dataPacket)
    {
        // Broadcasts the search packet to port 63096 on the limited broadcast address.
        UdpSender.Send(discoverySocket, _DeviceSearchPacket, _DeviceSearchPacket.Length, new IPEndPoint(IPAddress.Broadcast, 63096));
    }
    #endregion Overrides
}


#endregion Device Finder     
#endregion Midedor
