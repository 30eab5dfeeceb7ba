/*
 * Registers two camera device types with a plugin host and reads RTP media interleaved on an RTSP
 * connection. Each plugin's static constructor puts its model name into DeviceTypeRegistry. Its
 * Initialize then registers a DevType_RegInfo whose GetCameraService factory maps channel stream
 * types to provider types, and declares the media formats the device offers. RtspStreamReader is
 * separate: it takes an open connection stream, an RTCP stream, a list of per-channel chunks and a
 * parsed session. RunReceiveLoop then blocks, splitting the byte stream into '$'-framed packets,
 * handing payloads to each chunk's handlers and sending keep-alives when the session asks for
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.NetworkPorts;
using System.Threading;
using System.Text.RegularExpressions;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System.Net;
using MideDor.DevCon.Melradex.Cameras.Melradex.Models.Melradex_IPM3097Cam;
using MideDor.DevCon.Melradex.Cameras.Melradex.Models.Melradex_IPM3097Cam.IO;
using StreamChunk2 = PendingPacket;


public class SatekoCameraPlugin : IPlugin
{
    public const string DeviceTypeGuidText = "18D3668D-79A5-4E5D-85C2-52D550EAEF54";//Guid устройства
    public const string BrandName = "Sateko"; // Бренд - как выводить в списке устройств 
    public static Dictionary<Guid, string> ModelNames;//Словарь Guid устройства + его имя
    /// <summary>
    /// Runs once, on first use of the type, so the model is in both ModelNames and
    /// DeviceTypeRegistry before Initialize reads ModelNames in RegisterDevice.
    /// </summary>
    static SatekoCameraPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(DeviceTypeGuidText), "ST-CI-400(2,3)-1(3,4)-D"); // Имя устройства - как выводить в списке устройств
        foreach (Guid item in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(item, ModelNames[item]);
        }
    }
    /// <summary>
    /// Returns a fixed GUID that differs from DeviceTypeGuidText, so plugin identity and device
    /// type identity are separate here.
    /// </summary>
    public Guid Id
    {
        get
        {
            return new Guid("191C231E-2AD1-4D20-BA1B-F955FE19E2BE");//Уникальный Guid плагина
        }
    }
    public string Name
    {
        get
        {
            return BrandName;//Имя плагина
        }
    }
    public string Platform
    {
        get
        {
            return "Macroscop";//Брэнд видеонаблюдения плагина
        }
    }
    public void Initialize(IPluginHost host)
    {
        RegisterDevice(host);
    }

    /// <summary>
    /// Builds the device-type registration around the single GUID in DeviceTypeGuidText and looks
    /// the model name up in ModelNames, which the static constructor has already filled.
    /// </summary>
    private void RegisterDevice(IPluginHost host)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo() { DeviceTypeGuid = new Guid(DeviceTypeGuidText) };
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        // Adds a raw flag value to Discovery and Ptz; the extra bits are passed through as given.
        regInfo.Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.Discovery | Gardalor.IpDevices.Registration.DevType_Capabilities.Ptz | (Gardalor.IpDevices.Registration.DevType_Capabilities)0x412000;
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { NetworkPortCatalog.DefaultPortDescriptor };

        // Factory the host calls per camera: IO gets an alarm substream provider first, then every
        // substream parameter contributes two channel types, primary and secondary, derived from
        // its StreamType, both served by BersanMjpegStreamProvider.
        regInfo.GetCameraService = (conParam, subParams) => {
            var service = new CameraService(conParam, subParams);
            service.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.IO.BELRAVIO_DD3_AlarmSubStream);
            foreach (SubStreamParameters item in subParams)
            {
                ChannelStreamTypes PTZ = StreamTypeExtensions.ToPrimaryChannelType(item.StreamType);
                ChannelStreamTypes AlarmIn = StreamTypeExtensions.ToSecondaryChannelType(item.StreamType);
                service.StreamProviderTypes[PTZ] = typeof(BersanMjpegStreamProvider);
                service.StreamProviderTypes[AlarmIn] = typeof(BersanMjpegStreamProvider);
            }
            return service;
        };

        // The device type is registered before its media streams, and the following call declares
        // MJPEG and MPEG4 over RTSP or HTTP with one shared set of supported stream types.
        host.RegisterDevType(regInfo);

        // Регистрация видеопотоков камеры
        MediaStreamRegistrationExtensions.RegisterMediaStreams(host, new Guid(DeviceTypeGuidText),
            new VideoStreamFormats[] { VideoStreamFormats.MJPEG, VideoStreamFormats.MPEG4 },
            NetworkConnectionTypes.Rtsp | Gardalor.IpDevices.Registration.NetworkConnectionTypes.Http,
            new MediaStream_Capabilities()
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary
                                        | ChannelStreamTypes.ExtraStream
                                        | ChannelStreamTypes.PrimarySecondary
                                        | ChannelStreamTypes.IO
                                        | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.Extra2Stream | ChannelStreamTypes.Extra3Stream | ChannelStreamTypes.Extra2ArchiveStream | ChannelStreamTypes.Extra3ArchiveStream
            }
        );
    }
}
/// <summary>
/// Second device type, registered through an ONVIF discovery kit and separate per-format media
/// stream entries rather than the combined helper.
/// </summary>
public class VidatecCameraPlugin : IPlugin
{
    public const string DeviceTypeGuidText = "45763343-E760-496A-825A-3A71222B34AA";//Guid устройства
    public const string BrandName = "Vidatec"; // Бренд - как выводить в списке устройств 
    public static Dictionary<Guid, string> ModelNames;//Словарь Guid устройства + его имя
    static VidatecCameraPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(DeviceTypeGuidText), "AM-NC104(D,N)"); // Имя устройства - как выводить в списке устройств
        foreach (Guid item in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(item, ModelNames[item]);
        }
    }
    /// <summary>
    /// Reuses the device-type GUID as the plugin Id.
    /// </summary>
    public Guid Id
    {
        get
        {
            return new Guid(DeviceTypeGuidText);//Уникальный Guid плагина
        }
    }
    public string Name
    {
        get
        {
            return BrandName;//Имя плагина
        }
    }
    public string Platform
    {
        get
        {
            return "Macroscop";//Брэнд видеонаблюдения плагина
        }
    }
    /// <summary>
    /// The host's camera log manager is assigned before registration, so it is already in place
    /// when RegisterDevice and the factories it registers run.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterDevice(host);
    }

    private void RegisterDevice(IPluginHost host)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo();
        // A new discovery kit is built on each call of this delegate: two case-insensitive
        // patterns, a default credential and no extra regex verification flags.
        regInfo.GetDiscoveryKit = delegate
        {
            return new OnvifDiscoveryKit(
                new Regex("STARTEC", RegexOptions.IgnoreCase),
                new Regex("SNC-L2242ND", RegexOptions.IgnoreCase),
                new NetworkCredential("admin", "9999"),
                RegexVerificationFlags.None);
        };
        regInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities = DevType_Capabilities.Discovery | DevType_Capabilities.Ptz;

        // Primary, PrimarySecondary and IO providers are always set, and ExtraStream gets a
        // provider only when exactly two substream parameters are passed; with one or three it is
        // left unmapped.
        regInfo.GetCameraService = (conParam, subParams) =>
        {
            var service = new CameraService(conParam, subParams);
            service.StreamProviderTypes[ChannelStreamTypes.IO] = typeof(Melradex_AlarmSubStream);
            service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(AudioStreamProvider3);
            service.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] = typeof(AudioStreamProvider3);
            if (subParams.Length == 2)
                service.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(AudioStreamProvider3);

            return service;
        };

        host.RegisterDevType(regInfo);

        // Three entries follow, one per format, all over RTSP: MPEG4 covers only ExtraStream and
        // IO, while H264 and MJPEG also cover Primary and PrimarySecondary.
        MediaStream_RegInfo medRegMpeg = new MediaStream_RegInfo();
        medRegMpeg.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        medRegMpeg.StreamFormat = VideoStreamFormats.MPEG4;
        medRegMpeg.ConnectionType = NetworkConnectionTypes.Rtsp;
        medRegMpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.IO;
        host.RegisterMediaStreamInfo(medRegMpeg);

        MediaStream_RegInfo medRegH = new MediaStream_RegInfo();
        medRegH.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        medRegH.StreamFormat = VideoStreamFormats.H264;
        medRegH.ConnectionType = NetworkConnectionTypes.Rtsp;
        medRegH.Capabilities.SupportedStreamTypes = ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.IO;
        host.RegisterMediaStreamInfo(medRegH);
        
        MediaStream_RegInfo medRegM = new MediaStream_RegInfo();
        medRegM.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        medRegM.StreamFormat = VideoStreamFormats.MJPEG;
        medRegM.ConnectionType = NetworkConnectionTypes.Rtsp;
        medRegM.Capabilities.SupportedStreamTypes = ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.IO;
        host.RegisterMediaStreamInfo(medRegM);
    }
}
/// <summary>
/// Parses one RTSP connection's TCP-interleaved data; the caller owns both streams, the chunk list
/// and the session, and RunReceiveLoop blocks the calling thread until the stream ends,
/// cancellation is seen or a framing error throws.
/// </summary>
public class RtspStreamReader
{
    /// <summary>
    /// Reads never fill more than this many bytes of the buffer, although RunReceiveLoop allocates
    /// twice as much.
    /// </summary>
    private const int BufferSize = 1024 * 100;
    private Stream _connectionStream;
    private Stream _rtcpStream;
    /// <summary>
    /// Shared per-channel state; the loop matches entries by Channel and by PayloadLength against
    /// the RTP payload type, and writes SequenceId and IsValid back into them after each packet.
    /// </summary>
    private List<StreamChunk2> _chunks;
    private MideDor.DevCon.Sanyo.TCP.RtspResponseParserBase _session;

    public RtspStreamReader(Stream connectionStream, Stream rtcpStream, List<StreamChunk2> chunks, MideDor.DevCon.Sanyo.TCP.RtspResponseParserBase session)
    {
        _connectionStream = connectionStream;
        _rtcpStream = rtcpStream;
        _chunks = chunks;
        _session = session;
    }

    /// <summary>
    /// Moves the unconsumed tail to the start of the buffer and appends a fresh read after it.
    /// Example: received 100, position 98, so 2 bytes go to index 0, position becomes 0 and up to
    /// BufferSize - 2 more bytes are read. A read of zero or less means the stream ended, and the
    /// loop is aborted with errorMessage.
    /// </summary>
    private void ReadMore(byte[] buffer, ref int position, ref int received, string errorMessage)
    {
        int remaining = received - position;
        Buffer.BlockCopy(buffer, position, buffer, 0, remaining);
        position = 0;
        received = remaining;
        int count = _connectionStream.Read(buffer, received, BufferSize - received);
        if (count <= 0)
        {
            throw new Exception(errorMessage);
        }
        received += count;
    }

    public void RunReceiveLoop(CancellationToken cancellationToken)
    {
        uint ssrc = 0;
        // The report SSRC is this constant plus the current second (0 to 59), so it changes with
        // the time the loop starts.
        int ssrcBase = -1034301696;
        DateTime now = DateTime.Now;
        uint reportSsrc = (uint)(ssrcBase + now.Second);
        // Four-byte interleave prefix ('$', channel 1, two-byte length 52), followed by the two
        // built packets; ssrc is still 0 here and is patched into the array before each send.
        byte[] rtcpPacket = new byte[] { 36, 1, 0, 52 };
        byte[] indexPacket = SampleIndexPacket.BuildSampleIndexPacket(ssrc, reportSsrc, 0, 0, 0, 0, 0, 0);
        byte[] descriptorPacket = MetadataPacket.BuildMetadataPacket(ssrc, 1, 10, Dns.GetHostName());
        rtcpPacket = ByteArrayJoiner.Concat2(rtcpPacket, indexPacket).ToArray();
        rtcpPacket = ByteArrayJoiner.Concat2(rtcpPacket, descriptorPacket).ToArray();
        // Null until IntervalTimer.HasTimedOut first runs; it is passed by ref so the timer state
        // lives across iterations.
        int? keepAliveTimer = null;
        int payloadLength = 0;
        int position = 0;
        ushort lastSequence = 0;
        byte[] buffer = new byte[BufferSize * 2];
        ushort sequence = 0;
        bool enabled = true;
        uint lastTimestamp = 0;
        int received;
        // Each outer pass reads from index 0, because the inner loop consumes the whole previous
        // buffer. Cancellation is checked only after a read returns data, so a blocked read is not
        // interrupted.
        while ((received = _connectionStream.Read(buffer, 0, BufferSize)) > 0 && !cancellationToken.IsCancellationRequested)
        {
            position = 0;
            while (position < received)
            {
                // Guarantees the four header bytes are present, covering both the '$' header and
                // the "RTSP" check below.
                while (received - position < 4)
                {
                    ReadMore(buffer, ref position, ref received, "Ошибка чтения из сокета 1");
                }
                {
                    if (buffer[position] == '$')
                    {
                        position++;
                        byte channel = buffer[position];
                        bool channelKnown = false;
                        foreach (StreamChunk2 chunk in _chunks)
                        {
                            if (chunk.Channel == channel)
                            {
                                channelKnown = true;
                                break;
                            }
                        }
                        // Length is the big-endian 16-bit value after the channel byte; for
                        // example 0x01 0x2C gives 300.
                        payloadLength = (buffer[position + 1] << 8 | buffer[position + 2]);
                        position += 3;
                        // The whole payload must be in the buffer before parsing; ReadMore may
                        // shift it to index 0, which is why position is passed by ref.
                        while (received - position < payloadLength)
                        {
                            ReadMore(buffer, ref position, ref received, "Ошибка чтения из сокета 2");
                        }
                        if (channelKnown)
                        {
                            RtpPacket14 packet = new RtpPacket14(buffer, position, payloadLength);
                            ssrc = packet.Ssrc;
                            // When this flag is set, the first packet seen with a new timestamp of
                            // the video payload type gets Marker forced on; the very first packet
                            // only seeds lastTimestamp.
                            if (_session.ReservedFlag3)
                            {
                                if (lastTimestamp == 0)
                                {
                                    lastTimestamp = packet.Timestamp;
                                }
                                else if (lastTimestamp != packet.Timestamp
                                    && _session.VideoPayloadType == packet.PayloadType)
                                {
                                    packet.Marker = true;
                                    lastTimestamp = packet.Timestamp;
                                }
                            }
                            // Packets on a known channel whose payload type matches no chunk are
                            // dropped without touching any chunk state.
                            bool chunkFound = false;
                            foreach (StreamChunk2 chunk in _chunks)
                            {
                                if (chunk.Channel == channel && chunk.PayloadLength == packet.PayloadType)
                                {
                                    chunkFound = true;
                                    break;
                                }
                            }
                            if (chunkFound)
                            {
                                sequence = packet.SequenceNumber;
                                foreach (StreamChunk2 chunk in _chunks)
                                {
                                    if (chunk.Channel == channel && chunk.PayloadLength == packet.PayloadType)
                                    {
                                        lastSequence = chunk.SequenceId;
                                        enabled = chunk.IsValid;
                                        break;
                                    }
                                }
                                // The ushort cast keeps the gap check correct across wrap-around:
                                // sequence 0 after lastSequence 65535 gives 1. A packet also
                                // passes when the previous packet on this chunk had the marker
                                // (IsValid) or the payload type is 111.
                                if ((ushort)(sequence - lastSequence) == 1
                                    || enabled
                                    || packet.PayloadType == 111)
                                {
                                    foreach (StreamChunk2 chunk in _chunks)
                                    {
                                        if (chunk.Channel == channel && chunk.PayloadLength == packet.PayloadType)
                                        {
                                            byte[] frame = null;
                                            if (chunk.Payload != null)
                                            {
                                                // Same as !IsKeyFrame || enabled: the stored Payload
                                                // prefix is prepended unless the chunk is a
                                                // key-frame chunk after a gap.
                                                if (chunk.IsKeyFrame && enabled
                                                    || !chunk.IsKeyFrame)
                                                {
                                                    frame = new byte[packet.PayloadLength + chunk.Payload.Length];
                                                    Buffer.BlockCopy(chunk.Payload, 0, frame, 0, chunk.Payload.Length);
                                                    Buffer.BlockCopy(packet.RawData, packet.PayloadOffset, frame, chunk.Payload.Length, packet.PayloadLength);
                                                }
                                                else
                                                {
                                                    frame = new byte[packet.PayloadLength];
                                                    Buffer.BlockCopy(packet.RawData, packet.PayloadOffset, frame, 0, packet.PayloadLength);
                                                }
                                            }
                                            else
                                            {
                                                frame = new byte[packet.PayloadLength];
                                                Buffer.BlockCopy(packet.RawData, packet.PayloadOffset, frame, 0, packet.PayloadLength);
                                            }
                                            if (frame != null && frame.Length != 0)
                                            {
                                                if (chunk.VideoHandler != null)
                                                {
                                                    chunk.VideoHandler(frame, packet.Marker);
                                                }
                                            }
                                            // The video handler runs first, and AdtsHandler
                                            // receives the extension data only when the packet
                                            // carries an extension.
                                            if (!packet.HasExtension)
                                            {
                                                break;
                                            }
                                            chunk.AdtsHandler(packet.ExtensionData);
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // On a sequence gap the video handler gets a null frame with
                                    // the marker, so the consumer can see the loss; extension data
                                    // is still delivered.
                                    foreach (StreamChunk2 chunk in _chunks)
                                    {
                                        if (chunk.Channel == channel && chunk.PayloadLength == packet.PayloadType)
                                        {
                                            if (chunk.VideoHandler != null)
                                                chunk.VideoHandler(null, packet.Marker);
                                            if (!packet.HasExtension)
                                            {
                                                break;
                                            }
                                            chunk.AdtsHandler(packet.ExtensionData);
                                            break;
                                        }
                                    }
                                }
                                // Records the sequence and sets IsValid to the packet's marker, so
                                // the next packet is accepted after a gap only when this one ended
                                // a frame.
                                foreach (StreamChunk2 chunk in _chunks)
                                {
                                    if (chunk.Channel == channel && chunk.PayloadLength == packet.PayloadType)
                                    {
                                        chunk.SequenceId = sequence;
                                        chunk.IsValid = false;
                                        if (!packet.Marker)
                                        {
                                            break;
                                        }
                                        chunk.IsValid = true;
                                        break;
                                    }
                                }
                            }
                        }
                        // Unknown channels fall through to here, so their payload is skipped
                        // without parsing.
                        position += payloadLength;
                    }
                    else if (buffer[position] == 'R' && buffer[position + 1] == 'T' &&
                                    buffer[position + 2] == 'S' && buffer[position + 3] == 'P')
                    {
                        // A textual RTSP reply inside the data stream is skipped by jumping to the
                        // next '$' byte. If none is in the buffer, reads continue until BufferSize
                        // bytes are held, and the loop throws when no '$' appears by then.
                        int nextPacket = ByteSearch.IndexOf2(buffer, new byte[] { 36 }, position, received - position);
                        if (nextPacket != -1)
                        {
                            position = nextPacket;
                        }
                        else
                        {
                            bool found = false;
                            while (received < BufferSize)
                            {
                                ReadMore(buffer, ref position, ref received, "Ошибка чтения из сокета 4");
                                nextPacket = ByteSearch.IndexOf2(buffer, new byte[] { 36 }, position, received - position);
                                if (nextPacket != -1)
                                {
                                    position = nextPacket;
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                throw new Exception("Не найден следующий RTP-пакет.");
                            }
                        }
                    }
                    else
                    {
                        // Any other leading byte means the framing is lost; the parser resyncs at
                        // the next '$' in the current buffer or throws if there is none.
                        int nextPacket = ByteSearch.IndexOf2(buffer, new byte[] { 36 }, position, received - position);
                        if (nextPacket != -1)
                        {
                            position = nextPacket;
                        }
                        else
                        {
                            throw new Exception("Неверный заголовок TCP-Interleaved пакета.");
                        }
                    }
                }
            }
            // Keep-alives are checked only after a full buffer has been parsed, so none is sent
            // while the read blocks; the session timeout is taken as seconds and converted to
            // milliseconds.
            if (_session.ReservedFlag1
                && IntervalTimer.HasTimedOut(ref keepAliveTimer, (double)(_session.SessionTimeout * 1000), false))
            {
                if (_session.ReservedFlag4)
                {
                    // Writes the latest ssrc seen from an RTP packet in big-endian order at
                    // offsets 8 to 11 and 40 to 43 of the prepared packet.
                    rtcpPacket[8] = (byte)(ssrc >> 24);
                    rtcpPacket[9] = (byte)((ssrc & 0x00FF0000) >> 16);
                    rtcpPacket[10] = (byte)((ssrc & 0x0000FF00) >> 8);
                    rtcpPacket[11] = (byte)(ssrc & 0x000000FF);
                    rtcpPacket[40] = (byte)(ssrc >> 24);
                    rtcpPacket[41] = (byte)((ssrc & 0x00FF0000) >> 16);
                    rtcpPacket[42] = (byte)((ssrc & 0x0000FF00) >> 8);
                    rtcpPacket[43] = (byte)(ssrc & 0x000000FF);
                    // ReservedFlag2 picks whether the RTCP stream gets the Base64 text of the
                    // packet, as UTF-8 bytes, or the raw bytes.
                    byte[] encodedPacket = Encoding.UTF8.GetBytes(Convert.ToBase64String(rtcpPacket));
                    try
                    {
                        // A null connection stream ends the loop quietly instead of throwing.
                        if (_connectionStream == null)
                        {
                            return;
                        }
                        if (_session.ReservedFlag2)
                        {
                            _rtcpStream.Write(encodedPacket, 0, encodedPacket.Length);
                        }
                        else
                        {
                            _rtcpStream.Write(rtcpPacket, 0, rtcpPacket.Length);
                        }
                    }
                    catch (Exception exception)
                    {
                        // Send failures are only logged, so reception continues after a failed
                        // keep-alive.
                        Logger.LogError2(exception, "Ошибка при посылки данных камере по протоколу RTCP: \n");
                    }
                }
                else
                {
                    // Without ReservedFlag4 the keep-alive is an RTSP GET_PARAMETER on the
                    // connection stream itself; ChannelStep is post-incremented, so each request
                    // carries a new CSeq and the session keeps the next value.
                    string request =
                        string.Format("GET_PARAMETER {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\nAuthorization: {3}\r\n\r\n",
                        _session.ContentBase, _session.ChannelStep++,
                        _session.SessionId, _session.ReservedText5);
                    byte[] requestBytes = Encoding.ASCII.GetBytes(request);
                    try
                    {
                        if (_connectionStream == null)
                        {
                            return;
                        }
                        _connectionStream.Write(requestBytes, 0, requestBytes.Length);
                    }
                    catch (Exception exception)
                    {
                        Logger.LogError2(exception, "Ошибка при посылки данных камере по протоколу RTCP: \n");
                    }
                }
            }
        }
        // Reached with received <= 0 only when the stream ended; cancellation observed after a
        // successful read returns normally.
        if (received <= 0)
        {
            throw new Exception("Ошибка чтения из сокета 3");
        }
    }
}
