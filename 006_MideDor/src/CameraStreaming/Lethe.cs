using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.DigitalInputs;
using Basic.Device.Analysts.ThermalAlarm;
using CameraStreaming;
using Newtonsoft.Json;
using StreamHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

namespace CameraStreaming
{
    public class TimeServerSettings
    {
        [JsonProperty("Address")]
        public string Address
        {
            get
            {
                return address;
            }
            set
            {
                address = value;
            }
        }
        [JsonProperty("Enable")]
        public bool Enable
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
            }
        }
        [JsonProperty("Port")]
        public int Port
        {
            get
            {
                return port;
            }
            set
            {
                port = value;
            }
        }
        [JsonProperty("TimeZone")]
        public int TimeZone
        {
            get
            {
                return timeZone;
            }
            set
            {
                timeZone = value;
            }
        }
        [JsonProperty("UpdatePeriod")]
        public long UpdatePeriod
        {
            get
            {
                return updatePeriod;
            }
            set
            {
                updatePeriod = value;
            }
        }
        private string address;
        private bool isEnabled;
        private int port;
        private int timeZone;
        private long updatePeriod;
    }
    class ThermalAlarmMonitor
    {
        // Метод представляет принять данные для JSON
        public void ProcessThermalJson(string json)
        {
            //информирование
            logger.Debug(json);

            // Принятие массива обьектов детекции
            var Detector = ThermalEventJsonParser.Parse(json);

            // запуск цикла перебора
            foreach (var detect_object in Detector)
            {
                // Выделение точки высчитывания теплового паттерна
                if (detect_object is MideDor.DevCon.Melnonex.Cam.Analysts.ThermalAlarm.JsonClasses.AnatomyTempDetectDataContainer anatomy && anatomy.ManTempInfo.IsOverTemp)
                {
                    //временный - (уникальный) идентификатор человека
                    long face_id = anatomy.ManTempInfo.ObjectId;

                    // Добавление сведений о обнаружении - уникальный идентификатор и время обнаружения человека в сумке detectedFaces
                    if (detectedFaces.TryGetValue(face_id, out int empty_var) &&
                        !IntervalTimer.IsElapsed(empty_var, 25000))
                    {
                        logger.Debug($"Found same face id {face_id}");
                        continue;
                    }
                    // The stored tick is refreshed only when an alarm is raised, so a face seen
                    // steadily re-alarms every 25 seconds.
                    detectedFaces[face_id] = Environment.TickCount;

                    // Составление шаблонной рамки обнаружения
                    var face_rect_aList = anatomy.ManTempInfo.BoundingBox;
                    // BoundingBox is read as left, top, right, bottom; width and height are right
                    // minus left and bottom minus top.
                    var face_rect_X_list = face_rect_aList[0];
                    var face_rect_Y_list = face_rect_aList[1];
                    var face_rect_Width_list = face_rect_aList[2] - face_rect_X_list;
                    var face_rect_Height_list = face_rect_aList[3] - face_rect_Y_list;

                    // Maps device coordinates on a 0..8192 scale into the 0..1 range used for the
                    // rectangle.
                    double face_rect_X = coordinateMapper.Map((double)face_rect_X_list);
                    double face_rect_Y = coordinateMapper.Map((double)face_rect_Y_list);
                    double face_rect_Width = coordinateMapper.Map((double)face_rect_Width_list);
                    double face_rect_Height = coordinateMapper.Map((double)face_rect_Height_list);

                    Rect face_Rectangle = new Rect(face_rect_X, face_rect_Y, face_rect_Width, face_rect_Height);
                    var thermalEvent_rect = new CameraBuiltInThermalAlarmEvent(anatomy.ManTempInfo.HighTemp, face_Rectangle);

                    // Передача обьекта теплового детектирования в сервис анализа
                    thermalAlarm?.Invoke(thermalEvent_rect);
                }
                if (detect_object is MideDor.DevCon.Melnonex.Cam.Analysts.ThermalAlarm.JsonClasses.HotSpotWarningDataContainer hotSpot)
                {
                    // Составление шаблонной точки обнаружения
                    var hotSpot_X = coordinateMapper.Map((double)hotSpot.Point[0]);
                    var hotSpot_Y = coordinateMapper.Map((double)hotSpot.Point[1]);
                    // A hot spot is a single point, so a square of side 0.2 is built around it in
                    // the same 0..1 space.
                    Rect hotSpotRectangle = CreateCenteringRect(hotSpot_X, hotSpot_Y, 0.2);
                    var thermalEvent_rect = new CameraBuiltInThermalAlarmEvent(hotSpot.HotSpotValue, hotSpotRectangle);

                    // Передача обьекта теплового детектирования в сервис анализа
                    thermalAlarm?.Invoke(thermalEvent_rect);
                }
            }
            // Stale face entries are swept at most once every ten minutes; returning here skips
            // the sweep without affecting alarms already raised.
            if (!IntervalTimer.CheckElapsed(ref lastCleanupTick, 60 * 10 * 1000, false))
            {
                return;
            }
            // ToList copies the entries so removing from the dictionary does not break the loop.
            foreach (var detectedFaceEntry in detectedFaces.ToList())
            {
                if (IntervalTimer.IsElapsed(detectedFaceEntry.Value, 25000))
                {
                    detectedFaces.Remove(detectedFaceEntry.Key);
                }
            }
        }
        /// <summary>
        /// Builds a square of side width centred on the point, then shifts it, without shrinking
        /// it, to lie inside 0..1.
        /// </summary>
        private static Rect CreateCenteringRect(double centerX, double centerY, double width)
        {
            var rect = new Rect(centerX, centerY, 0, 0);
            rect.Inflate(width / 2, width / 2);
            if (rect.Left < 0)
            {
                rect.X = 0;
            }
            if (rect.Right >= 1)
            {
                // Example: centre 0.95 and width 0.2 give right 1.05, so X moves back by 0.05 to
                // 0.75.
                rect.X -= rect.Right - 1;
            }
            if (rect.Top < 0)
            {
                rect.Y = 0;
            }
            if (rect.Bottom >= 1)
            {
                rect.Y -= rect.Bottom - 1;
            }
            return rect;
        }

        public void RemoveThermalAlarmHandler(Action<CameraBuiltInThermalAlarmEvent> handler)
        {
            thermalAlarm -= handler;
        }

        public void AddThermalAlarmHandler(Action<CameraBuiltInThermalAlarmEvent> handler)
        {
            thermalAlarm += handler;
        }

        private readonly CoordinateMapper coordinateMapper = new CoordinateMapper(8192.0, 0.0, 1.0, 0.0);
        private readonly DeviceEvents.Logger logger = StreamHelpers.Logger.GetLogger("DevConMelnonexEvents");
        private event Action<CameraBuiltInThermalAlarmEvent> thermalAlarm;
        /// <summary>
        /// Starts at construction time, so the first sweep happens ten minutes after the monitor is
        /// created.
        /// </summary>
        private int? lastCleanupTick = Environment.TickCount;
        /// <summary>
        /// Maps a face ObjectId to the Environment.TickCount of its last alarm.
        /// </summary>
        private readonly Dictionary<long, int> detectedFaces = new Dictionary<long, int>();
    }
}
namespace MideDor.DevCon.Melnonex.Cam.Analysts.ThermalAlarm.JsonClasses
{ 
    class AnatomyTempDetectDataContainer : JsonEventBase
    {
        [JsonProperty("Class")]
        
        public string Class { get; set; }
        
        [JsonProperty("CountInGroup")]
        
        public long CountInGroup { get; set; }
        
        [JsonProperty("DetectRegion")]
        
        public long[][] DetectRegion { get; set; }
        
        [JsonProperty("EventSeq")]
        
        public long EventSeq { get; set; }
        
        [JsonProperty("FrameSequence")]
        
        public long FrameSequence { get; set; }
        
        [JsonProperty("GroupID")]
        
        public long GroupId { get; set; }
        
        [JsonProperty("IndexInGroup")]
        
        public long IndexInGroup { get; set; }
        
        [JsonProperty("IsHaveSmallPic")]
        
        public bool IsHaveSmallPic { get; set; }
        
        [JsonProperty("ManTempInfo")]
        
        public ManTempInfo ManTempInfo { get; set; }
        
        [JsonProperty("Mark")]
        
        public long Mark { get; set; }
        
        [JsonProperty("Name")]
        
        public string Name { get; set; }
        
        [JsonProperty("Object")]
        
        public object Object { get; set; }
        
        [JsonProperty("PTS")]
        
        public long Pts { get; set; }
        
        [JsonProperty("PresetID")]
        
        public long PresetId { get; set; }
        
        [JsonProperty("RuleId")]
        
        public long RuleId { get; set; }
        
        [JsonProperty("Sequence")]
        
        public long Sequence { get; set; }
        
        [JsonProperty("Source")]
        
        public long Source { get; set; }
        
        [JsonProperty("Track")]
        
        public object Track { get; set; }
        
        [JsonProperty("UTC")]
        
        public long Utc { get; set; }
        
        [JsonProperty("UTCMS")]
        
        public long Utcms { get; set; }
    }
}

namespace MideDor.DevCon.Melnonex.Cam.Analysts.ThermalAlarm.JsonClasses
{
    class HotSpotWarningDataContainer:JsonEventBase
    {
        [JsonProperty("AlarmCondition")]
        public string AlarmCondition { get; set; }

        [JsonProperty("HotSpotValue")]
        public double HotSpotValue { get; set; }

        [JsonProperty("Point")]
        public long[] Point { get; set; }

        [JsonProperty("TemperatureUnit")]
        public string TemperatureUnit { get; set; }
    }
}

namespace MideDor.DevCon.Melnonex.Cam.Analysts.ThermalAlarm.JsonClasses
{
    class ManTempInfo
    {
        [JsonProperty("BoundingBox")]
        public long[] BoundingBox { get; set; }

        [JsonProperty("HighTemp")]
        public double HighTemp { get; set; }

        [JsonProperty("IsOverTemp")]
        public bool IsOverTemp { get; set; }

        [JsonProperty("IsUnderTemp")]
        public bool IsUnderTemp { get; set; }

        [JsonProperty("ObjectID")]
        public long ObjectId { get; set; }

        [JsonProperty("TempUnit")]
        public long TempUnit { get; set; }
    }
}

namespace CameraStreaming
{
    internal class StringDigitalInputsHelper : DigitalInputsHelperBase<string>
    {
        public StringDigitalInputsHelper(Action<int, int> digitalInputChanged) : base(digitalInputChanged)
        {
        }

        protected override void _ProcessDigitalInputsData(string data)
        {
            // The parsed states are handed to the base class, which reports changes through the
            // callback given to the constructor.
            List<Gardalor.IpDevices.IO.DigitalPort> digitalInputs = DigitalInputParser.Parse(data);
            base.AddCurrentDigitalInputs(digitalInputs);
        }
    }
}

namespace CameraStreaming
{
    public abstract class RawH264StreamBase : RtspEnvironment.VideoStreamBase
    {
        public RawH264StreamBase(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters)
        {
            // Frames from the reset helper go straight to statistics and dispatch.
            streamResetHelper.FrameReceived = OnRawFrameReceived;
        }
        /// <summary>
        /// Each connect resets the stream helper and starts new session ids with frame counters at
        /// zero, so frames from an earlier connection are not numbered on from it.
        /// </summary>
        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            streamResetHelper.Reset();
            sessionId = Guid.NewGuid();
            frameCounter = 0;
            secondarySessionId = Guid.NewGuid();
            secondaryFrameCounter = 0;
            return true;
        }
        protected StreamResetHelper streamResetHelper = new StreamResetHelper();
        protected void OnRawFrameReceived(RawH264Frame frame)
        {
            RtspEnvironment.VideoStreamBase.UpdateFrameStatistics(frame);
            base.DispatchFrame(frame);
        }
    }
}
namespace CameraStreaming
{
    public abstract class RtpPacketBase
    {
        public RtpPacketBase(byte[] data, int startIndex, int count)
        {
            version = (byte)((data[startIndex] & 0xc0) >> 6);
            padding = (byte)((data[startIndex] & 0x20) >> 5);
            // Low five bits are shifted left by three here, so the stored value is eight times the
            // count field.
            reportCount = (byte)((data[startIndex] & 0x1f) << 3);
            payloadType = data[startIndex + 1];
            // Big-endian 16-bit length from bytes 2 and 3.
            length = (data[startIndex + 2] << 8 | data[startIndex + 3]);
        }
        public byte version;
        public byte padding;
        public byte reportCount;
        public byte payloadType;
        public int length;
        public static int headerLength = 4;
    }
}
namespace CameraStreaming
{
    public class RtpTextPacket : RtpPacketBase
    {
        public RtpTextPacket(byte[] data, int startIndex, int count) : base(data, startIndex, count)
        {
            // The payload type read from the packet is overwritten with the fixed text type.
            payloadType = defaultPayloadType;//et payload type independent of RTP
        }
        public static byte[] BuildTextPacket(uint ssrc, byte itemType, byte textLength, string text)
        {
            byte version = 2;
            byte padding = 0;
            byte sourceCount = 1;
            byte length = 4;
            // length is in 32-bit words, so the buffer is 4 * 4 + 4 = 20 bytes; only 10 of them
            // are left for text.
            byte[] packet = new byte[length * 4 + 4];
            packet[0] = (byte)((version << 6) | (padding << 5) | (sourceCount & 0x1f));
            packet[1] = defaultPayloadType;
            // length is a byte, so the high byte written here is always zero.
            packet[2] = (byte)((length & 0xff00) >> 8);
            packet[3] = (byte)(length & 0xff);
            packet[4] = (byte)((ssrc >> 24) & 0xFF);
            packet[5] = (byte)((ssrc & 0xFF0000) >> 16);
            packet[6] = (byte)((ssrc & 0xFF00) >> 8);
            packet[7] = (byte)(ssrc & 0xFF);
            packet[8] = itemType;
            packet[9] = textLength;
            // textBytes holds UTF-8 bytes, while copyLength is bounded by the character count, so
            // multibyte text is cut by bytes, not characters.
            byte[] textBytes = System.Text.Encoding.UTF8.GetBytes(text.ToCharArray(), 0, text.Length);
            int copyLength = Math.Min((int)textLength, text.Length);
            int offset = 10; //first 10 byte of data contain header info
            // A textLength above 10 with text longer than 10 characters would write past the
            // 20-byte buffer.
            for (int i = 0; i < copyLength; i++)
            {
                packet[offset] = textBytes[i];
                offset++;
            }
            return packet;
        }
        public static byte defaultPayloadType = 0xCa;
        public RtpTextPayload payload;
    }
}
namespace CameraStreaming
{
    public class RtpPacket2
    {
        public RtpPacket2(byte[] data, int startIndex, int count)
        {
            rawData = data;
            // Twelve bytes is the fixed RTP header; anything shorter, or a count running past the
            // end of the buffer, is rejected before any byte is read.
            if ((null == rawData) || (count < 12) || (startIndex < 0) || (rawData.Length - startIndex < count))
            {
                throw new Exception("I can not initialize the RTP package (because the packet header is incorrect)");
            }
            version = (byte)(rawData[startIndex] >> 6);
            if ((rawData[startIndex] & 0x20) == 0x20)
            {
                hasPadding = true;
            }
            if (hasPadding)
            {
                // With padding set, the last byte of the packet holds the padding length, which
                // includes that byte itself.
                paddingSize = rawData[startIndex + count - 1];
            }
            if ((rawData[startIndex] & 0x10) == 0x10)
            {
                hasExtension = true;
            }
            csrcCount = (byte)(rawData[startIndex] & 0xf);
            // Each contributing source adds four bytes, so csrcCount 3 gives a header of 12 + 12 =
            // 24 bytes.
            headerSize = 12 + 4 * csrcCount;
            if (headerSize > count)
            {
                throw new Exception("I can not initialize the RTP package (because the packet header is incorrect)");
            }
            if (hasExtension)
            {
                if (headerSize + 4 > count)
                {
                    throw new Exception("I can not initialize the RTP package (because the packet header is incorrect)");
                }
                extensionProfile = (rawData[startIndex + headerSize] << 8) | rawData[startIndex + headerSize + 1];
                // The extension length field counts 32-bit words, so a value of 2 means 8 bytes of
                // extension data after its 4-byte header.
                extensionLength = 4 * ((rawData[startIndex + headerSize + 2] << 8) | rawData[startIndex + headerSize + 3]);
                // Rejects an extension that would overrun the packet before the copy below reads
                // it.
                if (extensionLength > count - headerSize - 4)
                {
                    throw new Exception("I can not initialize the RTP package (because the packet header is incorrect)");
                }
                extensionData = new byte[extensionLength];
                System.Buffer.BlockCopy(rawData, startIndex + headerSize + 2 + 2, extensionData, 0, extensionLength);
                // Payload starts after the extension header and its data, so both are added to the
                // header size.
                headerSize += 4 + extensionLength;
            }
            if ((rawData[startIndex + 1] >> 7) == 0x1)
            {
                marker = true;
            }
            payloadType = (byte)(rawData[startIndex + 1] & 0x7F);
            sequenceNumber = (ushort)(rawData[startIndex + 2] << 8 | rawData[startIndex + 3]);
            timestamp = ((uint)rawData[startIndex + 4] << 24) | ((uint)rawData[startIndex + 5] << 16) | ((uint)rawData[startIndex + 6] << 8) | ((uint)rawData[startIndex + 7]);
            syncSource = ((uint)rawData[startIndex + 8] << 24) | ((uint)rawData[startIndex + 9] << 16) | ((uint)rawData[startIndex + 10] << 8) | ((uint)rawData[startIndex + 11]);
            csrcList = new uint[csrcCount];
            for (var i = 0; i < csrcCount; ++i)
            {
                int csrcOffset = startIndex + 12 + 4 * i;
                csrcList[i] = ((uint)rawData[csrcOffset] << 24) | ((uint)rawData[csrcOffset + 1] << 16) | ((uint)rawData[csrcOffset + 2] << 8) | ((uint)rawData[csrcOffset + 3]);
            }
            // Padding larger than what is left after the header would make the payload length
            // negative.
            if (paddingSize > count - headerSize)
            {
                throw new Exception("I can not initialize the RTP package (because the packet header is incorrect)");
            }
            payloadOffset = startIndex + headerSize;
            // Example: count 100, header 12, padding 4 gives a payload of 84 bytes at startIndex +
            // 12.
            payloadLength = count - headerSize - paddingSize;
            isProcessed = false;
        }
        public readonly bool hasPadding, hasExtension;
        public readonly byte version = 2, csrcCount, payloadType = 96;
        public bool marker;
        public readonly ushort sequenceNumber;
        public readonly uint timestamp, syncSource;
        public readonly uint[] csrcList;
        public readonly byte paddingSize;
        public readonly byte[] rawData;
        public readonly int headerSize = 12, payloadOffset, payloadLength, extensionProfile, extensionLength;
        public readonly byte[] extensionData;
        public bool isProcessed;
    }
}
