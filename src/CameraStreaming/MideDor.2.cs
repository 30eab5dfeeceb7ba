/*
 * Registers one camera model with the device host and supplies the stream readers it uses. The
 * driver's static constructor fills a GUID-to-model-name table, and Initialize turns that GUID
 * into a descriptor (detection rules, sound codec, stream factory) plus three channel
 * registrations. In the MJPEG and MPEG-4 bases, PlaybackLoop wraps receiveStream in
 * HttpHeaderStreamParser and pulls one body per ReadNextFrame call. JPEG bodies are published
 * directly, while MPEG-4 bodies go through a decoder whose callback publishes them. The CGI source
 * instead opens an HTTP client in OpenStream and reads alarm records until cancelled or
 * disconnected.
 */
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.Detection;
using Basic.Device.CameraService;
using Basic.Device.Discovery.Verificators.RegularExpression;
using DeviceEvents;
using StreamHelpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

namespace CameraStreaming
{
    #region Драйвер
    public class AvtechDeviceDriver : DeviceDriverBase
    {
        #region Известные шлюзы

        /// <summary>
        /// Public, mutable and static; initializeAV71xx indexes it by descriptor GUID, so a missing
        /// key there throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<Guid, string> ModelNamesById;

        /// <summary>
        /// Runs before any instance member of the driver is used, so the table is filled before
        /// Initialize reads it.
        /// </summary>
        static AvtechDeviceDriver()
        {
            ModelNamesById = new Dictionary<Guid, string>();

            ModelNamesById.Add(new Guid("140D24D4-BE1F-4344-B29A-235D6F2E1E6B"), "AVxxxx");

            // Hands each GUID/name pair in the table to DeviceRegistry2.ApplyRedirification, so
            // one call per added entry.
            foreach (Guid id in ModelNamesById.Keys)
            {
                DeviceRegistry2.ApplyRedirification(id, ModelNamesById[id]);
            }
        }

        #endregion

        #region Добавление устройства
        /// <summary>
        /// Уникальный идентификатор данной библиотеки.
        /// </summary>
        public Guid DriverId => new Guid("3D5DE3DC-DF4C-4D75-8A0E-8405BADC3B1D");

        /// <summary>
        /// Имя библиотеки.
        /// </summary>
        public string Name => "AVTech";

        /// <summary>
        /// Производитель.
        /// </summary>
        public string Manufacturer => "Macroscop";

        /// <summary>
        /// Регистрация устройства в системе
        /// </summary>
        /// <param name="Descriptions">Пополняемая коллекция описаний устройств.</param>
        public void Initialize(DeviceHost Descriptions)
        {
            // The only model set up here; the descriptor and registrations are all added to the
            // same host collection.
            initializeAV71xx(Descriptions);
        }

        #region AV71xx
        private void initializeAV71xx(DeviceHost Descriptions)
        {
            // CreateDetectionRules is a factory, so each invocation builds a fresh rule set with
            // its own regex instances and credential.
            DeviceDescriptor dr = new DeviceDescriptor
            {
                GUID = new Guid("140D24D4-BE1F-4344-B29A-235D6F2E1E6B"),
                CreateDetectionRules = () =>
                {
                    DetectionRuleSet rules = new DetectionRuleSet();
                    rules.AddRule(new DeviceNameRule(), new ConnectRule());
                    // Server-header check with a case-insensitive "avtech" pattern; the flag value
                    // is passed through as a raw cast.
                    rules.AddRule(new ServerHeaderRule(), new RegexRule(new Regex("avtech", RegexOptions.IgnoreCase), null, (RegexVerificationFlags)4));
                    // The second regex is case-sensitive, unlike the first, so only an upper-case
                    // "AV" followed by N or M matches.
                    rules.AddRule(new FakeDeviceFinder(), new RegexPairRule(new Regex("networkcamera", RegexOptions.IgnoreCase), new Regex("AV(N|M)"), (RegexVerificationFlags)2));
                    rules.AddCredential(new NetworkCredential("admin", "admin"));
                    return rules;
                }
            };
            // Reads the model name the static constructor stored under this same GUID.
            dr.modelName = ModelNamesById[dr.GUID];
            dr.VendorName = "AVTech";
            dr.OutputSoundCodec = new G711UOutputSoundCodec(8000, 1000);
            dr.capabilities = (DevType_Capabilities)24837L;
            // Factory for a stream instance; it reads subParams[0] unconditionally, so it needs at
            // least one sub-stream parameter.
            dr.CreateObject = (ConnectionParameters conParams, SubStreamParameters[] subParams) =>
            {
                ConfiguredStream newInstance = new ConfiguredStream(conParams, subParams)
                {
                    _stream_Additional = new ChannelSubStream(conParams),
                    _stream_Alarms = new Mpeg4SubStream(conParams),
                    _stream_Impulses = new MjpegSubStream(conParams)
                };

                // The addProvider keys are cast from raw numbers; keys 32 and 64 are added below
                // only for stream formats 2 or 3.
                newInstance.addProvider[(ChannelStreamTypes)16] = typeof(ControlStreamType);
                newInstance.addProvider[(ChannelStreamTypes)1] = typeof(RtspMotionSubStream);
                newInstance.addProvider[(ChannelStreamTypes)4] = typeof(RtspMotionSubStream);
                // Ties to the registrations below: the format 1 registration uses stream types 31
                // (1+2+4+8+16), while formats 2 and 3 use 127, which is 31 plus 32 and 64.
                if (subParams[0].StreamFormat == (VideoStreamFormats)2 || subParams[0].StreamFormat == (VideoStreamFormats)3)
                {
                    newInstance.addProvider[(ChannelStreamTypes)32] = typeof(RtspMotionSubStream);
                    newInstance.addProvider[(ChannelStreamTypes)64] = typeof(RtspMotionSubStream);
                }
                // The extra keys 2 and 8 are mapped only when exactly two sub-streams are given; a
                // longer array gets none of them.
                if (subParams.Length == 2)
                {
                    newInstance.addProvider[(ChannelStreamTypes)2] = typeof(RtspMotionSubStream);
                    newInstance.addProvider[(ChannelStreamTypes)8] = typeof(RtspMotionSubStream);
                    // Both format checks assign the same provider type to the same keys, so either
                    // sub-stream alone is enough to add them.
                    if (subParams[1].StreamFormat == (VideoStreamFormats)2 || subParams[1].StreamFormat == (VideoStreamFormats)3)
                    {
                        newInstance.addProvider[(ChannelStreamTypes)32] = typeof(RtspMotionSubStream);
                        newInstance.addProvider[(ChannelStreamTypes)64] = typeof(RtspMotionSubStream);
                    }
                }
                return newInstance;
            };

            Descriptions.AddDescriptor(dr);

            // Three registrations share the GUID and differ only in VideoFormat (1, 2, 3) and
            // StreamTypes; each is added before the variable is replaced.
            ChannelRegistration registration = new ChannelRegistration();
            registration.GUID = new Guid("140D24D4-BE1F-4344-B29A-235D6F2E1E6B");
            registration.VideoFormat = (VideoStreamFormats)1;
            registration.UseTransportProtocol = (NetworkConnectionTypes)5;
            registration.StreamSettings.StreamTypes = (ChannelStreamTypes)31;
            registration.StreamSettings.SubStreamFormats = new DeviceParameters[] { (DeviceParameters)8L, (DeviceParameters)8L };
            // Two frame-rate entries left at their default value, matching the two sub-stream
            // format entries.
            registration.StreamSettings.SubStreamFrameRates = new DeviceParameters[2];
            Descriptions.AddRegistration(registration);

            registration = new ChannelRegistration();
            registration.GUID = new Guid("140D24D4-BE1F-4344-B29A-235D6F2E1E6B");
            registration.VideoFormat = (VideoStreamFormats)2;
            registration.UseTransportProtocol = (NetworkConnectionTypes)5;
            registration.StreamSettings.StreamTypes = (ChannelStreamTypes)127;
            registration.StreamSettings.SubStreamFormats = new DeviceParameters[] { (DeviceParameters)8L, (DeviceParameters)8L };
            registration.StreamSettings.SubStreamFrameRates = new DeviceParameters[2];
            Descriptions.AddRegistration(registration);

            registration = new ChannelRegistration();
            registration.GUID = new Guid("140D24D4-BE1F-4344-B29A-235D6F2E1E6B");
            registration.VideoFormat = (VideoStreamFormats)3;
            registration.UseTransportProtocol = (NetworkConnectionTypes)5;
            registration.StreamSettings.StreamTypes = (ChannelStreamTypes)127;
            registration.StreamSettings.SubStreamFormats = new DeviceParameters[] { (DeviceParameters)8L, (DeviceParameters)8L };
            registration.StreamSettings.SubStreamFrameRates = new DeviceParameters[2];
            Descriptions.AddRegistration(registration);
        }
        #endregion

        #endregion
    }
    #endregion

    #region Специализированный источник детекции
    #endregion

    #region Mjpeg-источник
    public abstract class MjpegSubStreamBase : SubStreamBase
    {
        public MjpegSubStreamBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
        {
        }

        /// <summary>
        /// Ends by exception rather than returning null: the parser returns null at end of stream,
        /// and that is turned into a SubStreamException.
        /// </summary>
        protected override void PlaybackLoop(CancellationToken cancellationToken)
        {
            HttpHeaderStreamParser parser = new HttpHeaderStreamParser(receiveStream);
            while (!cancellationToken.IsCancellationRequested)
            {
                byte[] data = parser.ReadNextFrame();
                if (data == null || data.Length == 0)
                    throw new SubStreamException("Aviosys_mjpeg_substream.Parser returned an empty array.");

                // Publishes only bodies starting with the JPEG start-of-image marker FF D8; any
                // other body is dropped without notice.
                if (data[0] == 0xFF && data[1] == 0xD8)
                {
                    RawMJPEGFrame rawFrame = new RawMJPEGFrame();
                    FrameDispatcher.MakeMetadata(rawFrame);
                    rawFrame.UndecodedRefData = BufferConverter.Decode(data);
                    PublishRawFrame(rawFrame);
                }
            }
        }
    }
    #endregion

    #region Mpeg4-источник
    public abstract class Mpeg4SubStreamBase : SubStreamBase
    {
        /// <summary>
        /// Created anew on every PlaybackLoop call, so it holds one decoder per playback run.
        /// </summary>
        protected Mpeg4Decoder frameDecoder;

        public Mpeg4SubStreamBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
        {
        }

        protected override void PlaybackLoop(CancellationToken cancellationToken)
        {
            frameDecoder = new Mpeg4Decoder();
            // The callback is set before StartReceiving so that frames decoded from the first
            // packets already reach OnFrameDecoded.
            frameDecoder.AfterPacketOutput = OnFrameDecoded;
            frameDecoder.StartReceiving();

            HttpHeaderStreamParser parser = new HttpHeaderStreamParser(receiveStream);
            while (!cancellationToken.IsCancellationRequested)
            {
                byte[] data = parser.ReadNextFrame();
                if (data == null || data.Length == 0)
                    throw new SubStreamException("Aviosys9070_mpeg4_substream.Parser returned an empty array.");

                DecodeAndReceive(data);
            }
        }

        /// <summary>
        /// One HTTP body may carry several frames, so it is split by FrameSplitter using the codec
        /// name for format value 2 and each part is fed separately.
        /// </summary>
        void DecodeAndReceive(byte[] data)
        {
            if (data == null || data.Length == 0)
                return;

            foreach (byte[] framesFromParser in FrameSplitter.AllFramesEnumeration(
                data,
                VideoFormatHelper.GetCodecName((VideoStreamFormats)2)))
            {
                // lastTimestamp is passed by reference, so its value carries over from one packet
                // to the next across the whole run.
                frameDecoder.OnPacketReceive(framesFromParser, 0, framesFromParser.Length, timeBase, ref lastTimestamp);
            }
        }

        /// <summary>
        /// Runs when the decoder outputs a frame, not on the playback thread's read, and publishes
        /// it with metadata attached.
        /// </summary>
        protected void OnFrameDecoded(RawMPEG4Frame rawFrame)
        {
            FrameDispatcher.MakeMetadata(rawFrame);
            PublishRawFrame(rawFrame);
        }
    }
    #endregion

    #region Источник данных по CGI
    internal class CgiPollingSubStream : PollingSubStreamBase
    {
        /// <summary>
        /// Channel number of the last record read, taken from byte 14 of each record in
        /// PlaybackLoop.
        /// </summary>
        protected int lastChannelId;
        CgiClient httpWrapper;
        /// <summary>
        /// A single trigger instance passed with every record that PlaybackLoop forwards.
        /// </summary>
        readonly AlarmTriggerSink fireParseParametersBegin = new AlarmTrigger();

        public CgiPollingSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
        {
        }

        /// <summary>
        /// Returns true whenever Connect returns; a failure can only surface as an exception from
        /// the client.
        /// </summary>
        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            // The port is set before the client is built, so withPort reflects 80 when passed to
            // it.
            SetPort(80);

            //Формирование клиента
            httpWrapper = new CgiClient(
                devAddress,
                withPort,
                "/GetData.cgi",
                new NetworkCredential(DeviceSettings.Login, DeviceSettings.Password),
                ConnectionInfoProvider.GetVideoFormat(DeviceSettings),
                null,
                RequestTimeout()
            );

            httpWrapper.Connect();
            return true;
        }

        protected override void ClearSources()
        {
            // Releases the HTTP client before the base class clears its own sources.
            httpWrapper.TryCloseAndFree();
            base.ClearSources();
        }

        protected override IFrameSource CreateFrameSource()
        {
            return new FrameSource(
                httpWrapper.IsAlwaysConnected(),
                httpWrapper.GetRequestContent(),
                new FrameClock()
            );
        }

        /// <summary>
        /// Also stops when the disconnected flag is set, not only on cancellation.
        /// </summary>
        protected override void PlaybackLoop(CancellationToken cancellationToken)
        {
            AlarmDataReader reader = services.GetRequiredService<AlarmDataReader>(ReceiveStream);
            while (!cancellationToken.IsCancellationRequested && !disconnected)
            {
                var data = reader.ReadNextFrame(cancellationToken);
                // Each record must hold at least 15 bytes past its offset; byte 14 selects the
                // channel whose sender receives the data.
                lastChannelId = data.GetData()[data.GetOffset() + 14];

                SendFrameAndFreeBuf(lastChannelId).ReceivedData(data.GetData(), data.GetOffset(), data.GetLength(), true, fireParseParametersBegin);
            }
        }
    }
    #endregion

    #region Парсер потоков с HTTP-заголовками
    public class HttpHeaderStreamParser : LegacyHttpCameraStream
    {
        /// <summary>
        /// True between a successful parseHeader and the copy of that body; DataLen is valid only
        /// while it is set.
        /// </summary>
        bool headerParsed;
        string ContentType;
        int DataLen;

        public HttpHeaderStreamParser(Stream InnerStream) : base(InnerStream)
        {
            // Fourteen, the length of "Content-Length"; ReadNextFrame waits for more unread bytes
            // than this before trying to parse a header.
            IndexOfContentLen = "Content-Length".Length;
            headerParsed = false;
            DataLen = -1;
            ContentType = string.Empty;
        }

        /// <summary>
        /// Scans forward from position for CRLF-terminated lines, reading Content-Length, DataLen
        /// and Content-Type, and stops at the first empty line seen once a positive length is
        /// known. Example: "Content-Length: 5\r\n\r\nHELLO" at position 0 gives the line
        /// "Content-Length: 5" when the CR at 17 is found, DataLen 5 and hdrEnd 19; the CRLF at 19
        /// yields an empty line, so position becomes 21, the start of "HELLO".
        /// </summary>
        bool parseHeader()
        {
            bool foundHeader = false;
            int hdrBegin = position;
            int hdrEnd = hdrBegin;

            for (int i = position + 1; !foundHeader && i < basicBufferLength; ++i)
            {
                // hdrBegin trails i by one, so this tests the byte pair at i-1 and i; hdrEnd marks
                // where the current line started.
                if (buffer[hdrBegin + 0] == 0x0D && buffer[hdrBegin + 1] == 0x0A)
                {
                    string line = Encoding.ASCII.GetString(buffer, hdrEnd, hdrBegin - hdrEnd);
                    hdrEnd = i + 1;
                    string lower = line.ToLower();
                    if (lower.StartsWith("content-length", StringComparison.OrdinalIgnoreCase))
                    {
                        Match match = Regex.Match(line, @"\d+");
                        if (match != Match.Empty)
                        {
                            DataLen = int.Parse(match.Value);
                        }
                    }
                    // A DataLen line overrides an earlier Content-Length value, because the last
                    // matching line in the header wins.
                    if (line.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase))
                    {
                        Match match = Regex.Match(line, @"\d+");
                        if (match != Match.Empty)
                        {
                            DataLen = int.Parse(match.Value);
                        }
                    }
                    if (line.StartsWith("content-type", StringComparison.OrdinalIgnoreCase))
                    {
                        // Only the text between the first and second colon is kept, so a type
                        // value containing ':' is cut short.
                        string[] type = line.Split(':');
                        if (type.Length > 1)
                        {
                            ContentType = type[1].Trim();
                        }
                    }
                    foundHeader = line == "" && DataLen > 0;
                }
                hdrBegin = i;
            }

            // On failure position stays put, so the next call rescans the same header with more
            // bytes received; DataLen is reset so no partial length is kept.
            if (foundHeader)
            {
                position = hdrEnd;
                leftLen = basicBufferLength - position;
            }
            else DataLen = -1;

            return foundHeader;
        }

        /// <summary>
        /// Returns one body per call, or null when ReceiveData delivers no bytes; position and
        /// leftLen advance past the copied body.
        /// </summary>
        public override byte[] ReadNextFrame()
        {
            byte[] srcFrame = null;
            DataLen = -1;
            ContentType = string.Empty;

            while (srcFrame == null)
            {
                // The body is copied out only once all DataLen bytes are buffered after the
                // header.
                if (leftLen >= DataLen && headerParsed)
                {
                    srcFrame = new byte[DataLen];
                    Buffer.BlockCopy(buffer, position, srcFrame, 0, DataLen);
                    position += DataLen;
                    leftLen = basicBufferLength - position;

                    headerParsed = false;

                    return srcFrame;
                }
                if (leftLen > IndexOfContentLen && !headerParsed)
                {
                    headerParsed = parseHeader();
                }

                if (!headerParsed || leftLen < DataLen)
                {
                    // Unread bytes are moved to the start only when fewer than 102400 bytes of
                    // room remain past basicBufferLength; otherwise data keeps being appended in
                    // place.
                    if (bufferSize - basicBufferLength < 102400)
                    {
                        if (leftLen != 0 && position != 0)
                        {
                            if (leftLen + position <= buffer.Length)
                            {
                                // The source and destination ranges may overlap; a
                                // Buffer.BlockCopy within the same array copies correctly when
                                // they overlap.
                                Buffer.BlockCopy(buffer, position, buffer, 0, leftLen); // shift to zero position
                            }
                            else
                                throw new Exception("Mistake: " + leftLen + " + " + position + " > " + buffer.Length);
                        }

                        // With leftLen 0 this simply drops all consumed bytes by resetting the
                        // buffer to empty.
                        position = 0;
                        basicBufferLength = leftLen;
                    }

                    // Asks for up to 102400 more bytes; zero received means end of stream and the
                    // caller gets null.
                    if (ReceiveData(102400) == 0)
                        return null;
                }
            }

            return srcFrame;
        }

        /// <summary>
        /// Значение Content-Length из последнего разобранного заголовка.
        /// </summary>
        public int GetContentLength()
        {
            // After ReadNextFrame returns a body this still holds that body's length, until the
            // next call resets it to -1.
            return DataLen;
        }

        /// <summary>
        /// Значение Content-Type из последнего разобранного заголовка.
        /// </summary>
        public string GetContentType()
        {
            // Holds the type of the body just returned until the next ReadNextFrame call clears it
            // to an empty string.
            return ContentType;
        }
    }
    #endregion
}
