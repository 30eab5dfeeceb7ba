/*
 * Provides pieces of a camera streaming pipeline: a JSON-mapped settings object for a time server,
 * a helper that turns string digital-input data into port lists, a stream base that routes raw
 * H.264 frames from a reset helper into statistics and dispatch, and packet code for RTP-style
 * headers. RtpPacket2 validates a byte range and decodes a full RTP fixed header, the optional
 * CSRC list, the header extension and the padding into the payload's offset and length.
 * RtpPacketBase decodes a compact four-byte header. RtpTextPacket reuses that layout when parsing
 * and writes it when building a fixed 20-byte text packet.
 */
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
    /// <summary>
    /// Plain settings bag for JSON (de)serialization; each property reads and writes its own
    /// backing field with no validation, so any port, time zone or period value passes through
    /// unchanged.
    /// </summary>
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
}

namespace CameraStreaming
{
    internal class StringDigitalInputsHelper : DigitalInputsHelperBase<string>
    {
        public StringDigitalInputsHelper(Action<int, int> digitalInputChanged) : base(digitalInputChanged)
        {
        }

        /// <summary>
        /// Parsing is delegated to DigitalInputParser.Parse, and the resulting port list is handed
        /// to the base class, which also receives the callback given to the constructor.
        /// </summary>
        protected override void _ProcessDigitalInputsData(string data)
        {
            List<Gardalor.IpDevices.IO.DigitalPort> digitalInputs = DigitalInputParser.Parse(data);
            base.AddCurrentDigitalInputs(digitalInputs);
        }
    }
}

namespace CameraStreaming
{
    /// <summary>
    /// Base for streams that deliver raw H.264 frames: streamResetHelper produces the frames, and
    /// each one goes through OnRawFrameReceived, which updates statistics before the base class
    /// dispatches it.
    /// </summary>
    public abstract class RawH264StreamBase : RtspEnvironment.VideoStreamBase
    {
        public RawH264StreamBase(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters)
        {
            // The field initializer for streamResetHelper runs before this body, so the helper
            // already exists here; this hookup is what lets the helper's frames reach
            // DispatchFrame.
            streamResetHelper.FrameReceived = OnRawFrameReceived;
        }
        /// <summary>
        /// Each open starts from a clean state: the helper is reset and both sessions get new
        /// identifiers with their counters at zero, so counting restarts for the new connection.
        /// Always returns true.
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
            // Statistics are updated before dispatch, so they include every frame passed on.
            RtspEnvironment.VideoStreamBase.UpdateFrameStatistics(frame);
            base.DispatchFrame(frame);
        }
    }
}
namespace CameraStreaming
{
    /// <summary>
    /// Decodes the first four header bytes at startIndex; the caller must supply at least
    /// headerLength bytes from there, or array indexing throws IndexOutOfRangeException. Example:
    /// bytes 81 CA 00 04 give version 2, padding 0, count 1, payload type 0xCA and length 4.
    /// </summary>
    public abstract class RtpPacketBase
    {
        public RtpPacketBase(byte[] data, int startIndex, int count)
        {
            version = (byte)((data[startIndex] & 0xc0) >> 6);
            padding = (byte)((data[startIndex] & 0x20) >> 5);
            // Low five bits hold the count field.
            reportCount = (byte)(data[startIndex] & 0x1f);
            payloadType = data[startIndex + 1];
            // Length is a big-endian 16-bit value: bytes 0x01 0x02 give 258.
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
            payloadType = defaultPayloadType;//et payload type independent of RTP
        }
        /// <summary>
        /// Builds a fixed 20-byte packet: the 4-byte header (version 2, no padding, count 1,
        /// defaultPayloadType, length 4), the SSRC big-endian in bytes 4–7, itemType in byte 8,
        /// textLength in byte 9 and the text from byte 10, at most 10 bytes; unused bytes stay
        /// zero.
        /// </summary>
        public static byte[] BuildTextPacket(uint ssrc, byte itemType, byte textLength, string text)
        {
            byte version = 2;
            byte padding = 0;
            byte sourceCount = 1;
            byte length = 4;
            // A length of 4 gives 4 * 4 + 4 = 20 bytes in total.
            byte[] packet = new byte[length * 4 + 4];
            // Example: version 2, padding 0 and count 1 give 0x80 | 0x01 = 0x81.
            packet[0] = (byte)((version << 6) | (padding << 5) | (sourceCount & 0x1f));
            packet[1] = defaultPayloadType;
            packet[2] = (byte)((length & 0xff00) >> 8);
            packet[3] = (byte)(length & 0xff);
            // Example: ssrc 0x01020304 is written as bytes 01 02 03 04.
            packet[4] = (byte)((ssrc >> 24) & 0xFF);
            packet[5] = (byte)((ssrc & 0xFF0000) >> 16);
            packet[6] = (byte)((ssrc & 0xFF00) >> 8);
            packet[7] = (byte)(ssrc & 0xFF);
            packet[8] = itemType;
            packet[9] = textLength;
            byte[] textBytes = System.Text.Encoding.UTF8.GetBytes(text.ToCharArray(), 0, text.Length);
            // The copy is bounded by both textLength and text.Length; e.g. "Hello" with textLength
            // 3 copies "Hel" into bytes 10–12.
            int copyLength = Math.Min((int)textLength, text.Length);
            int offset = 10; //first 10 byte of data contain header info
            // Text that does not fit in the 20-byte buffer is not copied.
            for (int i = 0; i < copyLength && offset < packet.Length; i++)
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
    /// <summary>
    /// Decodes an RTP fixed header (RFC 3550) from count bytes at startIndex, checking each length
    /// as it goes and throwing a plain Exception on any inconsistency; the payload is not copied
    /// but located by payloadOffset and payloadLength within rawData.
    /// </summary>
    public class RtpPacket2
    {
        public RtpPacket2(byte[] data, int startIndex, int count)
        {
            // The caller's array is kept by reference, so later changes to it show through rawData
            // and the payload.
            rawData = data;
            // Checks for null, the 12-byte minimum fixed header, a negative start and that count
            // bytes exist from startIndex, all before anything is read.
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
                // With the padding bit set, the last byte of the packet gives how many bytes to
                // drop from the end.
                paddingSize = rawData[startIndex + count - 1];
            }
            if ((rawData[startIndex] & 0x10) == 0x10)
            {
                hasExtension = true;
            }
            csrcCount = (byte)(rawData[startIndex] & 0xf);
            // Each contributing source adds 4 bytes; e.g. csrcCount 2 gives 20, which must fit in
            // count before the CSRC list is read.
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
                // The extension length field counts 32-bit words, so a value of 1 becomes 4 bytes;
                // the check below requires those bytes plus the 4-byte extension header to lie
                // inside the packet.
                extensionLength = 4 * ((rawData[startIndex + headerSize + 2] << 8) | rawData[startIndex + headerSize + 3]);
                if (extensionLength > count - headerSize - 4)
                {
                    throw new Exception("I can not initialize the RTP package (because the packet header is incorrect)");
                }
                extensionData = new byte[extensionLength];
                System.Buffer.BlockCopy(rawData, startIndex + headerSize + 2 + 2, extensionData, 0, extensionLength);
                // The header now spans the fixed part, the CSRCs, the 4-byte extension header and
                // its data; e.g. 20 + 4 + 4 = 28.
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
            // Padding larger than what follows the header would make payloadLength negative, so it
            // is rejected.
            if (paddingSize > count - headerSize)
            {
                throw new Exception("I can not initialize the RTP package (because the packet header is incorrect)");
            }
            payloadOffset = startIndex + headerSize;
            // Example: count 100, header 28 and padding 3 give payloadOffset startIndex + 28 and
            // payloadLength 69.
            payloadLength = count - headerSize - paddingSize;
            isProcessed = false;
        }
        public readonly bool hasPadding, hasExtension;
        /// <summary>
        /// These initializers are always overwritten, because the constructor assigns version,
        /// payloadType and headerSize itself.
        /// </summary>
        public readonly byte version = 2, csrcCount, payloadType = 96;
        /// <summary>
        /// marker and isProcessed are the only non-readonly fields, so callers can change them
        /// after parsing; isProcessed starts false.
        /// </summary>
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
