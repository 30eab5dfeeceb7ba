/*
 * Provides CGI and HTTP stream connectors for one camera device family, together with the plugin
 * registration that wires them up. Video is requested over a channel-bitmask URL, and binary
 * responses are cut into fixed-header packets for the frame parser. Motion state arrives in two
 * ways: the alarm HTTP client's text, or a status page polled once a second and read digit by
 * digit per channel. PacketAssembler rebuilds chunked frames and routes each finished one to
 * handlers by stream id. HttpFrameStreamReader pulls header-delimited frames out of a growing
 * buffer, compacting it and reading more as needed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

using Basic.Device.Alarm;
using Basic.Device.Alarm.Detection;
using Basic.Exceptions;

namespace CameraStreaming
{
    /// <summary>
    /// Video sub-stream whose URL and response handling both branch on whether StreamFormat is 1
    /// (JPEG push) or anything else (binary video packets).
    /// </summary>
    internal class CgiVideoSubStream : CgiSubStreamBase
    {
        public CgiVideoSubStream(ConnectionParameters connParams, SubStreamParameters subStreamParams)
            : base(connParams, subStreamParams)
        {
        }

        /// <summary>
        /// The channel becomes a one-bit mask, 2^(ChannelNum-1), so channel 3 gives 4. For the
        /// non-JPEG branch, channel 1 with StreamType 0 yields
        /// "/cgi-bin/net_video.cgi?hq=1&amp;iframe=1&amp;pframe=1&amp;audio=0". Any other
        /// StreamType sends hq=0, and audio is always turned off.
        /// </summary>
        protected override string BuildRequestPath()
        {
            int addrMask = (int)Math.Pow(2, (GetConnectionParams().ChannelNum - 1));
            if (GetSubStreamParams().StreamFormat == (VideoStreamFormats)1)
            {
                return string.Format("/cgi-bin/net_jpeg.cgi?ch={0}&push=1", addrMask);
            }
            int needHQ = GetSubStreamParams().StreamType == (StreamTypes)0 ? 1 : 0;
            return "/cgi-bin/net_video.cgi?" + string.Format("hq={0}", needHQ) +
                        string.Format("&iframe={0}", addrMask) +
                        string.Format("&pframe={0}", addrMask) +
                        "&audio=0";
        }

        /// <summary>
        /// JPEG push responses go to the base handling unchanged. Any other format is only parsed
        /// when the content type contains "octet-stream", and other bodies are ignored without
        /// logging.
        /// </summary>
        protected override void ProcessResponse(Basic.Data.ByteDataChunk segment, string contentType, Dictionary<string, string> respHeaders)
        {
            if (GetSubStreamParams().StreamFormat == (VideoStreamFormats)1)
            {
                base.ProcessResponse(segment, contentType, respHeaders);
                return;
            }
            if (!contentType.Contains("octet-stream"))
            {
                return;
            }

            ParsePackets(segment);
        }

        /// <summary>
        /// Skips a 288-byte leading block, then walks packets that each have a 44-byte header whose
        /// payload length sits at header offset 40. For example, a 1000-byte segment leaves 712
        /// after the skip; a 300-byte payload then consumes 44 + 300, leaving 368 for the next
        /// packet. BeginOffset and Length are moved forward as bytes are consumed.
        /// </summary>
        private void ParsePackets(Basic.Data.ByteDataChunk segment)
        {
            segment.BeginOffset = segment.BeginOffset + 288;
            segment.Length = segment.Length - 288;
            while (segment.Length > 0)
            {
                int payloadLen = StreamHelpers.FrameLengthParser.GetInstance().ParseFrameLength(segment.Buffer, segment.BeginOffset + 40);
                // A zero or negative length ends parsing of the whole segment, not just the
                // current packet.
                if (payloadLen <= 0)
                {
                    StreamHelpers.Logger.Warn(string.Format("Parsed incorrect frame length - {0}", payloadLen));
                    break;
                }
                segment.BeginOffset = segment.BeginOffset + 44;
                segment.Length = segment.Length - 44;
                FrameParser.ParseData(segment.Buffer, segment.BeginOffset, payloadLen, true, FrameSource);

                segment.BeginOffset = segment.BeginOffset + payloadLen;
                segment.Length = segment.Length - payloadLen;
            }
        }
    }

    /// <summary>
    /// Decodes the alarm payload as UTF-8 and reports detection when it contains "Motion Alarm",
    /// case-insensitively. The result is true or false, never null, and the area argument is not
    /// consulted.
    /// </summary>
    internal class MotionAlarmDetectionHelper : DetectionBaseHelper<byte[], IAlarmArea>
    {
        public MotionAlarmDetectionHelper(ConnectionParameters connectionParameters, Action<Rect[]> detectionOnAction, Action detectionOffAction)
            : base(connectionParameters, detectionOnAction, detectionOffAction, false) { }
        protected override bool? _ProcessDetectionData(IAlarmArea detectionData, byte[] data)
        {
            return Encoding.UTF8.GetString(data).IndexOf("Motion Alarm", StringComparison.InvariantCultureIgnoreCase) != -1;
        }
    }

    /// <summary>
    /// Alarm sub-stream that reads raw frames from an AlarmHttpClient and hands their
    /// interpretation to MotionAlarmDetectionHelper.
    /// </summary>
    internal class MotionAlarmSubStream : AlarmSubStreamBase<byte[], IAlarmArea>
    {
        private readonly AlarmHttpClient m_alarmClient;

        public MotionAlarmSubStream(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters)
            : base(connectionParameters, subStreamParameters)
        {
            m_alarmClient = new AlarmHttpClient(connectionParameters);
        }

        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            // Each open builds a fresh detection helper bound to this stream's detected and
            // undetected callbacks and connects the client before base.OpenStream runs.
            // ClearSources is the matching disconnect.
            MdHelper = new MotionAlarmDetectionHelper(DeviceSettings, ProcessDetectedAction, ProcessUndetectedAction);
            m_alarmClient.Connect();
            return base.OpenStream(cancellationToken);
        }

        protected override void ClearSources()
        {
            m_alarmClient.Disconnect();
        }

        protected override AlarmType GetAlarmDataType(byte[] rawData)
        {
            return (AlarmType)2;
        }

        protected override byte[] RecieveData(CancellationToken cancellationToken)
        {
            return m_alarmClient.ReadNextFrame();
        }
    }

    /// <summary>
    /// Builds one device descriptor for the given plugin guid, registers it, and only then
    /// registers the supported stream formats and channel stream types under the same guid.
    /// </summary>
    public static class DeviceRegistrationHelper
    {
        public static void RegisterDevice(DeviceEvents.DeviceHost reg, Guid guid, string vendor, string name)
        {
            var param = new DeviceEvents.DeviceDescriptor()
            {
                PluginGuid = guid,
                VendorName = vendor,
                DriverName = name,
                DeviceCapabilities = (DevType_Capabilities)65750L,
                StorageType = (DeviceStorageType)2,
                SupportedProtocols = new double[] { 1 },
                StreamCapabilities = new List<DeviceEvents.DeviceCapability>
                {
                    StreamHelpers.StreamCapabilities.MainStream
                },
                ServerFactoryCreator = (conParams, subStreamParams) =>
                    {
                        // Every factory gets an alarm source plus connector types keyed by
                        // ChannelStreamTypes 1, 4 and 128. The first two both map to the audio
                        // connection type.
                        var factory =
                            new StreamHelpers.ConfiguredStream(conParams, subStreamParams)
                            {
                                AlarmSource = new AlarmSourceFactory(conParams),
                                CgiConnectors =
                                {
                                    [(ChannelStreamTypes)1] = typeof(OinOneAudioStreamConnection),
                                    [(ChannelStreamTypes)4] = typeof(OinOneAudioStreamConnection),
                                    [(ChannelStreamTypes)128] = typeof(AlarmEventSubStream)
                                }
                            };

                        // Only when exactly two sub-stream parameter sets are passed are keys 2
                        // and 8 also mapped to the audio connection type. Any other count returns
                        // the base mapping.
                        if (subStreamParams.Length != 2)
                        {
                            return factory;
                        }

                        factory.CgiConnectors[(ChannelStreamTypes)2] =
                                typeof(OinOneAudioStreamConnection);
                        factory.CgiConnectors[(ChannelStreamTypes)8] =
                                typeof(OinOneAudioStreamConnection);

                        return factory;
                    }
            };

            reg.RegisterNewDevice(param);
            StreamHelpers.DeviceRegistry.RegisterStreamFormats(reg, guid, new VideoStreamFormats[]
                    {
                        (VideoStreamFormats)3,
                        (VideoStreamFormats)4,
                    },
                    (NetworkConnectionTypes)2,
                    new DeviceEvents.ChannelSettings()
                    {
                        StreamTypes = (ChannelStreamTypes)143,
                    });
        }
    }

    /// <summary>
    /// XML-serializable alarm settings, with each property bound to the element name in its
    /// attribute. AnyElements and AnyAttr collect elements and attributes that match no property,
    /// so they survive deserialization.
    /// </summary>
    public class AlarmEventSettings
    {
        [XmlElement(ElementName = "sensorAlarmIn", IsNullable = true)]
        public SensorAlarmSettings SensorAlarmIn { get; set; }

        [DefaultValue(null)]
        [XmlElement(ElementName = "sceneChange", IsNullable = true)]
        public AlarmElement SceneChange { get; set; }

        [DefaultValue(null)]
        [XmlElement(ElementName = "perimeterAlarm", IsNullable = true)]
        public AlarmElement PerimeterAlarm { get; set; }

        [DefaultValue(null)]
        [XmlElement(ElementName = "tripwireAlarm", IsNullable = true)]
        public AlarmElement TripwireAlarm { get; set; }

        [XmlElement(ElementName = "oscAlarm", IsNullable = true)]
        public AlarmElement OscAlarm { get; set; }

        [DefaultValue(null)]
        [XmlElement(ElementName = "clarityAbnormal", IsNullable = true)]
        public AlarmElement ClarityAbnormal { get; set; }

        [DefaultValue(null)]
        [XmlElement(ElementName = "colorAbnormal", IsNullable = true)]
        public AlarmElement ColorAbnormal { get; set; }

        [DefaultValue(null)]
        [XmlElement(ElementName = "vfdAlarm", IsNullable = true)]
        public AlarmElement VfdAlarm { get; set; }

        [XmlElement(ElementName = "aoiEntryAlarm", IsNullable = true)]
        public AlarmElement AoiEntryAlarm { get; set; }

        [DefaultValue(null)]
        [XmlElement(ElementName = "aoiLeaveAlarm", IsNullable = true)]
        public AlarmElement AoiLeaveAlarm { get; set; }

        [DefaultValue(null)]
        [XmlElement(ElementName = "passlineAlarm", IsNullable = true)]
        public AlarmElement PasslineAlarm { get; set; }

        [XmlAnyElement]
        public XmlElement[] AnyElements;

        [XmlAnyAttribute]
        public System.Xml.XmlAttribute[] AnyAttr;
    }

    /// <summary>
    /// Reassembles frames that arrive split into chunks. The state covers one message at a time:
    /// the buffer, the write position, the expected total, and the header of the first chunk.
    /// </summary>
    public class PacketAssembler
    {
        private byte[] m_data;
        private int m_curPosInData;
        private int m_dataLenInBytes;
        private int m_channelNumFromOne;
        private FrameChunkHeader m_curProcessingMessage;
        /// <summary>
        /// Handlers that receive completed frames, matched by stream id.
        /// </summary>
        private List<ChunkHandler> m_dataGateways;

        public PacketAssembler(List<ChunkHandler> gateways, int channelNumFromOne)
        {
            m_dataGateways = gateways;
            m_channelNumFromOne = channelNumFromOne;
            m_curProcessingMessage = null;
        }

        /// <summary>
        /// A first chunk allocates a buffer of the announced total and starts a message. Later
        /// chunks are appended only while a message is open, so chunks arriving before any first
        /// chunk are dropped. With a total of 3000 and chunks of 1400, 1400 and 200, the position
        /// goes 1400, 2800, 3000 and the frame is dispatched. Exceptions are logged rather than
        /// rethrown, so a bad chunk does not stop the caller.
        /// </summary>
        public virtual void ProcessPacket(Basic.Data.ByteDataChunk segment, byte index)
        {
            try
            {
                FrameChunkHeader headerData = new FrameChunkHeader(segment.Buffer, segment.BeginOffset, segment.Length, m_channelNumFromOne);
                if (headerData.IsFirstChunk())
                {
                    m_dataLenInBytes = headerData.GetTotalLength();
                    m_data = new byte[m_dataLenInBytes];
                    m_curProcessingMessage = headerData;
                    m_curPosInData = 0;
                }
                if (m_curProcessingMessage != null)
                {
                    // A chunk that would write past the announced total abandons the whole
                    // message. Following chunks are then ignored until the next first chunk.
                    if ((m_curPosInData + headerData.GetChunkLength()) > m_data.Length)
                    {
                        m_curProcessingMessage = null;
                        StreamHelpers.Logger.Warn("34EB4440-0A18-4AF6-9D55-D241CDBB0CE9");
                        return;
                    }
                    Buffer.BlockCopy(segment.Buffer, headerData.GetPayloadOffset(), m_data, m_curPosInData, headerData.GetChunkLength());
                    m_curPosInData += headerData.GetChunkLength();
                    if (m_curPosInData == m_dataLenInBytes)
                    {
                        // Handlers get their own copy, separate from the assembler's working
                        // buffer.
                        byte[] dataCopy = new byte[m_data.Length];
                        Buffer.BlockCopy(m_data, 0, dataCopy, 0, m_data.Length);
                        SendDataToGateways(dataCopy, m_curProcessingMessage);
                        m_curProcessingMessage = null;
                    }
                }
            }
            catch (Exception ex)
            {
                StreamHelpers.Logger.Exception(ex, "2FCF13FE-094B-4DA9-94A0-3DD62FF54A0A");
            }
        }

        /// <summary>
        /// Every handler whose stream id equals the message's receives the same array. If none
        /// match, the frame is discarded.
        /// </summary>
        private void SendDataToGateways(byte[] data, FrameChunkHeader message)
        {
            foreach (ChunkHandler gw in m_dataGateways)
            {
                if (gw.GetStreamId() == message.GetStreamId())
                {
                    gw.DataReceived(data, message);
                }

            }
        }
    }

    /// <summary>
    /// Polling sub-stream that turns the status page's act_motion field into detected and
    /// undetected events for this channel.
    /// </summary>
    public class CgiMotionSubStream : CgiPollingSubStreamBase
    {
        public CgiMotionSubStream(ConnectionParameters conParams, SubStreamParameters subStreamParams)
          : base(conParams, subStreamParams)
        {
        }

        protected override void HandleResponse(string response)
        {
            ProcessEvents(response);
        }

        /// <summary>
        /// Takes the digits after "act_motion=" up to '&amp;', and reads the digit at position
        /// ChannelNum-1. With "act_motion=0100&amp;", channel 2 reads '1' and raises detection over
        /// the full normalized frame Rect(0,0,1,1), while channel 1 reads '0' and clears it.
        /// Convert.ToBoolean treats any nonzero digit as detected. A missing field, or one shorter
        /// than the channel number, produces no event.
        /// </summary>
        private void ProcessEvents(string response)
        {
            try
            {

                string motionInfo = System.Text.RegularExpressions.Regex.Match(
                    System.Text.RegularExpressions.Regex.Match(response, "act_motion=\\d+&").ToString(), "\\d+").ToString();
                if (!string.IsNullOrEmpty(motionInfo) && DeviceSettings.ChannelNum <= motionInfo.Length)
                {
                    int val;
                    if (!int.TryParse(motionInfo[DeviceSettings.ChannelNum - 1].ToString(), out val))
                    {
                        return;
                    }
                    if (System.Convert.ToBoolean(val))
                    {
                        ProcessDetectedAction(new[] { new Rect(0, 0, 1, 1) });
                    }
                    else
                    {
                        ProcessUndetectedAction();
                    }
                }
            }
            catch (Exception ex)
            {
                StreamHelpers.Logger.Exception(ex, "2A3F1AF1-1F9A-45F5-BCD1-FDABC98A60CD");
            }
        }
    }

    /// <summary>
    /// Base class for sub-streams that repeatedly fetch one CGI status URL and pass the text to
    /// HandleResponse.
    /// </summary>
    public abstract class CgiPollingSubStreamBase : PollingSubStreamBase<PollingContext>
    {
        protected string StatusUrl;
        protected abstract void HandleResponse(string response);

        public CgiPollingSubStreamBase(
            ConnectionParameters conParams,
            SubStreamParameters subStreamParams
            )
            : base(conParams, subStreamParams)
        {
        }

        /// <summary>
        /// StatusUrl is built only after base initialization succeeds, from the base Host and Port,
        /// so PlaybackLoop depends on this having returned true.
        /// </summary>
        protected override bool TryInitialize()
        {
            if (!base.TryInitialize())
            {
                return false;
            }
            StatusUrl = string.Format(
                "http://{0}:{1}{2}",
                Host,
                Port,
                "/cgi-bin/webra_fcgi.fcgi?action=get_live&menu=live.status"
                );
            return true;
        }

        /// <summary>
        /// Cancellation is checked once per iteration, so a stop request takes effect after the
        /// current request and the one-second sleep. An empty or null response throws, which ends
        /// the loop.
        /// </summary>
        protected override void PlaybackLoop(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                string serverResponse =
                    StreamHelpers.HttpHelper.ExecuteGetRequest(
                        Credentials, StatusUrl,
                        false, true, null, "\r\n", false, 15000
                        );

                if (string.IsNullOrEmpty(serverResponse))
                {
                    throw new CgiCommandExecutorException("Could not execute CGI request");
                }

                this.HandleResponse(serverResponse);

                StreamHelpers.ThreadHelper.Sleep(1000);
            }
        }

        protected override void OnStarted()
        {
        }

        protected override void OnStopped()
        {
        }
    }

    /// <summary>
    /// Reads header-prefixed frames from a stream. Each frame is a block of CRLF lines ending in a
    /// blank line, followed by a body whose size comes from Content-Length or DataLen.
    /// </summary>
    public class HttpFrameStreamReader : BufferedStreamReader2
    {
        private bool m_isHeaderReceived;
        private string m_ContentType;
        /// <summary>
        /// -1 means no length has been parsed for the current frame.
        /// </summary>
        private int m_ContentLength;

        public HttpFrameStreamReader(Stream stream)
          : base(stream)
        {
            // The header needs more than 14 buffered bytes (the length of "Content-Length") before
            // parsing is attempted.
            boundaryLen = "Content-Length".Length;
            m_isHeaderReceived = false;
            m_ContentLength = -1;
            m_ContentType = string.Empty;
        }

        /// <summary>
        /// Scans CRLF-terminated lines from dataStartPos, keeping the last Content-Length or
        /// DataLen value seen and the Content-Type value. On success, dataStartPos points at the
        /// first body byte. On failure, the length is reset and dataStartPos is left alone, so the
        /// next call rescans the same header from its start.
        /// </summary>
        private bool ParseHeaders()
        {
            bool result = false;
            int curPos = dataStartPos;
            int prevPos = curPos;
            int i;

            for (i = curPos + 1; !result && i < dataEnd; ++i)
            {
                // curPos always trails i by one, so each adjacent byte pair is tested for CR LF,
                // and the decoded line excludes the CR.
                if (buf[curPos] == 13 && buf[i] == 10)
                {
                    string curLine = Encoding.ASCII.GetString(
                        buf, prevPos, curPos - prevPos);
                    prevPos = i + 1;
                    curLine.ToLower();

                    if (curLine.StartsWith("content-length",
                        System.StringComparison.OrdinalIgnoreCase))
                    {
                        System.Text.RegularExpressions.Match numMatcher =
                            System.Text.RegularExpressions.Regex.Match(curLine, "\\d+");
                        if (numMatcher !=
                            System.Text.RegularExpressions.Match.Empty)
                        {
                            m_ContentLength = int.Parse(numMatcher.Value);
                        }
                    }

                    if (curLine.StartsWith("DataLen",
                        System.StringComparison.OrdinalIgnoreCase))
                    {
                        System.Text.RegularExpressions.Match numMatcher =
                            System.Text.RegularExpressions.Regex.Match(curLine, "\\d+");
                        if (numMatcher !=
                            System.Text.RegularExpressions.Match.Empty)
                        {
                            m_ContentLength = int.Parse(numMatcher.Value);
                        }
                    }

                    if (curLine.StartsWith("content-type",
                        System.StringComparison.OrdinalIgnoreCase))
                    {
                        string[] tokens = curLine.Split(':');
                        if (tokens.Length > 1)
                        {
                            m_ContentType = tokens[1].Trim();
                        }
                    }

                    // A blank line counts as the end of the header only after a positive length
                    // has been seen. For example, a leading CRLF left over from the previous frame
                    // is skipped instead of ending an empty header.
                    result = curLine == "" && m_ContentLength > 0;
                }
                curPos = i;
            }

            if (result)
            {
                // i has already been advanced past the LF of the blank line, so it indexes the
                // body.
                dataStartPos = i;
                dataCount = dataEnd - dataStartPos;
            }
            else
            {
                m_ContentLength = -1;
            }

            return result;
        }

        /// <summary>
        /// Loops until a whole body is buffered: parse the header when enough bytes are present,
        /// compact and read more when they are not, then copy the body out. Returns null when a
        /// read yields no bytes.
        /// </summary>
        public override byte[] ReadFrame()
        {
            byte[] res = null;
            m_ContentLength = -1;
            m_ContentType = string.Empty;

            while (res == null)
            {
                // The body is complete. It is copied out, the read position is advanced past it,
                // and the header flag is cleared so the next frame's header is parsed.
                if ((dataCount >= m_ContentLength) && m_isHeaderReceived)
                {
                    res = new byte[m_ContentLength];
                    System.Buffer.BlockCopy(buf, dataStartPos, res, 0, m_ContentLength);
                    dataStartPos += m_ContentLength;
                    dataCount = dataEnd - dataStartPos;
                    m_isHeaderReceived = false;
                    return res;
                }

                if ((dataCount > boundaryLen) && !m_isHeaderReceived)
                {
                    m_isHeaderReceived = ParseHeaders();
                }

                if (!m_isHeaderReceived || (dataCount < m_ContentLength))
                {
                    // When less than 100 KiB of free space remains after dataEnd, unread bytes are
                    // moved to the buffer start so the next 100 KiB read has room.
                    if (bufLen - dataEnd < 100 * 1024)
                    {
                        if (dataCount != 0 && dataStartPos != 0)
                        {
                            if ((dataCount + dataStartPos) >
                                buf.Length)
                            {
                                System.Exception ex =
                                    new System.Exception("Mistake: " +
                                        dataCount + " + " +
                                        dataStartPos + " > " +
                                        buf.Length);
                                throw ex;
                            }

                            System.Buffer.BlockCopy(buf, dataStartPos,
                                buf, 0, dataCount);
                        }

                        dataStartPos = 0;
                        dataEnd = dataCount;
                    }

                    if (ReceiveMoreData(100 * 1024) == 0)
                    {
                        return null;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Length of the most recently parsed header. It stays valid after ReadFrame returns until
        /// the next call resets it.
        /// </summary>
        public int GetFrameLength()
        {
            return m_ContentLength;
        }

        /// <summary>
        /// Content type of the most recently parsed header, or empty if none has been parsed since
        /// the last reset.
        /// </summary>
        public string GetContentType()
        {
            return m_ContentType;
        }
    }
}
