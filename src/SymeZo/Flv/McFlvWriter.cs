/*
 * Builds byte arrays for FLV output: the file header, an AVC sequence-header tag made from an
 * SPS/PPS blob, and video and audio tags. It also builds tags of types 0x40, 0x20 and 0x80 whose
 * body is a date and time. Every tag goes through GetTagBytes, which writes the 11-byte header,
 * the body and the trailing previous-tag-size field, so the arrays can be appended one after
 * another after the header. Video timestamps come from the injected calculator, and audio
 * timestamps come from a tick-count calculator.
 */
using System;
using System.IO;
using System.Reflection;

namespace SymeZo.Flv
{
    // Запись тегов в соответствии со спецификацией d10_spec.pdf
    public class McFlvWriter
    {
        /// <summary>
        /// 9 and 8 are the standard FLV video and audio tag types.
        /// </summary>
        const byte VideoTagType = 9;
        const byte AudioTagType = 8;
        /// <summary>
        /// Types 0x40, 0x20 and 0x80 are written by the date-marker methods below with timestamp 0
        /// and a GetTimestampBody body.
        /// </summary>
        const byte TimestampTagType = 0x40;
        const byte EndOfArchiveTagType = 0x20;
        /// <summary>
        /// Audio timing is the tick count elapsed since this writer was constructed, and the frame
        /// time passed to GetSoundTagBytes is ignored.
        /// </summary>
        readonly TimestampCalculator _soundTimestampCalculator = new TickCountTimestampCalculator();
        readonly TimestampCalculator _videoTimestampCalculator;
        const byte NoFramesTagType = 0x80;

        public McFlvWriter(TimestampCalculator timestampVideoTimestampCalculator)
        {
            _videoTimestampCalculator = timestampVideoTimestampCalculator;
        }

        public static byte[] GetFlvHeaderBytes()
        {
            // 0x05 sets the FLV audio-present bit (0x04) and the video-present bit (0x01).
            byte avVideo = 0x05; // 101

            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms))
                {
                    // Signature
                    bw.Write((byte)'F');
                    bw.Write((byte)'L');
                    bw.Write((byte)'V');

                    // Version
                    bw.Write((byte)1);

                    // flags
                    bw.Write(avVideo);

                    // data offset
                    bw.WriteUInt32(9);

                    // previous back pointer, zero for the first tag
                    bw.WriteUInt32(0);
                }

                // Thirteen bytes in all: the 9-byte header plus the 4-byte zero back pointer, so
                // the first tag can follow directly.
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Expects the blob to open with a 4-byte start code and returns the bytes from index 4 up
        /// to the next 00 00 00 01. Example: 00 00 00 01, 10 SPS bytes, 00 00 00 01, 4 PPS bytes
        /// gives j = 10. With no second start code the scan ends early and the last four bytes are
        /// left out.
        /// </summary>
        static byte[] GetSps(byte[] specInitData)
        {
            var j = 0;
            for (var i = 4; i < specInitData.Length - 4; i++)
            {
                if (specInitData[i] == 0 && specInitData[i + 1] == 0 && specInitData[i + 2] == 0 && specInitData[i + 3] == 1)
                {
                    break;
                }
                j++;
            }

            var res = new byte[j];
            Buffer.BlockCopy(specInitData, 0 + 4, res, 0, j);
            return res;
        }

        /// <summary>
        /// Copies everything after the start code at startPos. In the 22-byte example startPos is
        /// 14, so the 4 bytes from index 18 are taken. A startPos past Length - 4 gives a negative
        /// size and throws.
        /// </summary>
        static byte[] GetPps(byte[] specInitData, int startPos)
        {
            var j = specInitData.Length - (startPos + 4);

            var res = new byte[j];

            Buffer.BlockCopy(specInitData, startPos + 4, res, 0, j);

            return res;
        }

        static byte[] GetAdcrBytes(byte[] specData)
        {
            // sps[0] is the NAL header, so the profile, compatibility and level below are sps[1]
            // to sps[3]; an SPS shorter than 4 bytes throws.
            var sps = GetSps(specData);
            var pps = GetPps(specData, sps.Length + 4);

            // 0xFF declares 4-byte NAL length prefixes, matching the 32-bit length that
            // GetVideoFrameBody writes, and 0xE1 declares one SPS. Each set's 16-bit length is
            // written as a zero byte followed by the low byte of the length.
            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms))
                {
                    // configurationVersion
                    bw.Write((byte)1);

                    //  AVCProfileIndication
                    bw.Write(sps[1]);

                    //   profile_compatibility 
                    bw.Write(sps[2]);

                    //  AVCLevelIndication
                    bw.Write(sps[3]);

                    // 6 бит reserved + 2 бита lengthSizeMinusOne
                    bw.Write((byte)0xff);

                    // 3 бита reserved + 5 бит numOfSequenceParameterSets
                    bw.Write((byte)0xe1);

                    // sps length
                    bw.Write((byte)0);

                    // length field
                    bw.Write((byte)sps.Length);

                    // sps
                    bw.Write(sps);

                    // numOfPictureParameterSets
                    bw.Write((byte)1);

                    // pps length
                    bw.Write((byte)0);

                    // length field
                    bw.Write((byte)pps.Length);

                    // pps
                    bw.Write(pps);
                }

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Wraps the decoder record in a video tag with timestamp 0; the argument is the
        /// start-code-prefixed SPS and PPS blob, not a frame.
        /// </summary>
        public static byte[] GetAvcDecoderConfigurationRecord(byte[] avcFrameMemoryStream)
        {
            byte[] body;

            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms))
                {
                    // 0x17 is frame type 1 (key frame) in the high nibble and codec 7 (AVC) in the
                    // low nibble.
                    bw.Write((byte)0x17);

                    // AVCPacketType, IsAVCSequenceHeader
                    bw.Write((byte)0);

                    // CompositionTime
                    bw.WriteUInt24(0);

                    var adcr = GetAdcrBytes(avcFrameMemoryStream);
                    bw.Write(adcr);
                }

                body = ms.ToArray();
            }

            return GetTagBytes(0, VideoTagType, body);
        }

        public byte[] GetVideoTagBytes(Gardalor.IReferencedBytes data, bool isKeyFrame, DateTime frameTimestamp)
        {
            // Composition time is read before CalcTimestamp runs, so it is the value left by the
            // previous frame's call; with CorrectedTimestampCalculator it is 0 for the first
            // frame.
            var compositionTime = _videoTimestampCalculator.CalcCompositionTime();

            var body = GetVideoFrameBody(data, isKeyFrame, compositionTime);
            var timestamp = _videoTimestampCalculator.CalcTimestamp(frameTimestamp);

            return GetTagBytes(timestamp, VideoTagType, body);
        }

        byte[] GetVideoFrameBody(Gardalor.IReferencedBytes frame, bool isKeyFrame, int compositionTime)
        {
            byte[] body;

            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms))
                {
                    // FrameType + CodecID
                    var frameType = isKeyFrame ? 1 : 2;
                    var codecId = 7;
                    // Key frames give 0x17, other frames 0x27.
                    var b = (byte)((frameType << 4) + codecId);
                    bw.Write(b);

                    // AVC packet type 1 marks NAL data, and the whole frame gets one 4-byte length
                    // prefix.
                    bw.Write((byte)1);
                    // Only the low 24 bits are kept, which is the signed 24-bit form: -20 becomes
                    // FF FF EC.
                    bw.WriteUInt24(compositionTime);
                    bw.WriteUInt32(frame.Length);

                    bw.Write(frame.Buffer, frame.Offset, frame.Length);
                }

                body = ms.ToArray();
            }

            return body;
        }

        public byte[] GetSoundTagBytes(Gardalor.IReferencedBytes frame, DateTime frameTimestamp)
        {
            var body = GetSoundTagBody(frame);
            var timestamp = _soundTimestampCalculator.CalcTimestamp(frameTimestamp);

            return GetTagBytes(timestamp, AudioTagType, body);
        }

        /// <summary>
        /// Writes the 11-byte tag header (type, 24-bit size, 24-bit timestamp, extended timestamp
        /// byte, 24-bit stream id 0), then the body, then the 32-bit whole-tag size.
        /// </summary>
        static byte[] GetTagBytes(int timestamp, byte tagType, byte[] body)
        {
            var flvTag = new FlvTag(tagType, timestamp, body.Length, body);

            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms))
                {
                    //TagType
                    bw.Write(flvTag.DataType);

                    // BodySize
                    bw.WriteUInt24(flvTag.BodySize);

                    // Timestamp
                    bw.WriteUInt24(flvTag.Timestamp);

                    // The extended byte holds timestamp bits 24 to 31: 0x01234567 is written as 23
                    // 45 67 and then 01.
                    bw.Write((byte)((flvTag.Timestamp & 0xFF000000) >> 24));

                    // StreamID
                    bw.WriteUInt24(0);

                    // pack
                    if (flvTag.BodySize != 0)
                    {
                        var b = flvTag.Body;
                        bw.Write(b);
                    }

                    // PreviousTagSize
                    bw.WriteUInt32(flvTag.BodySize + 11);
                }
                         
                return ms.ToArray();
            }
        }

        static byte[] GetSoundTagBody(Gardalor.IReferencedBytes frame)
        {
            byte[] body;

            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms))
                {
                    // AUDIODATA header

                    // === AUDIODATA ===
                    // SoundFormat (4 bits)
                    // |   SoundRate (2 bits)
                    // |   |   SoundSize (1 bit)
                    // |   |   |    SoundType (1 bit)
                    // |   |   |    |

                    var b = (byte)130;
                    // 130 is binary 1000 0010: SoundFormat 8, SoundRate 0, SoundSize 1 and
                    // SoundType 0 in the layout above. The frame follows with no further header.
                    bw.Write(b);

                    bw.Write(frame.Buffer, frame.Offset, frame.Length);
                }

                body = ms.ToArray();
            }

            return body;
        }

        public static byte[] GetMetaBytes()
        {
            // Returns null when the embedded resource is absent; otherwise a single Read of the
            // stream's full length fills the array.
            using (var str = Assembly.GetExecutingAssembly().GetManifestResourceStream("SymeZo.Res.metabytess"))
            {
                if (null == str)
                {
                    return null;
                }

                var bytes = new byte[str.Length];
                str.Read(bytes, 0, bytes.Length);

                return bytes;
            }
        }

        /// <summary>
        /// Marker tags carry timestamp 0 whatever frameTimestamp is, and the date appears only in
        /// the body.
        /// </summary>
        public byte[] GetBrirarelTimestampTagBytes(DateTime frameTimestamp)
        {
            var body = GetTimestampBody(frameTimestamp);
            return GetTagBytes(0, TimestampTagType, body);
        }

        public byte[] GetBrirarelEndOfArchiveTagBytes(DateTime frameTimestamp)
        {
            var body = GetTimestampBody(frameTimestamp);
            return GetTagBytes(0, EndOfArchiveTagType, body);
        }

        /// <summary>
        /// The body is 24 bytes: six big-endian 32-bit fields from year to second, with no time
        /// zone or sub-second part.
        /// </summary>
        static byte[] GetTimestampBody(DateTime frameTimestamp)
        {
            byte[] body;

            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms))
                {
                    // year 1-9999
                    bw.WriteUInt32(frameTimestamp.Year);
                    // month 1-12
                    bw.WriteUInt32(frameTimestamp.Month);
                    // day of month 1-31
                    bw.WriteUInt32(frameTimestamp.Day);
                    // hour 0-23
                    bw.WriteUInt32(frameTimestamp.Hour);
                    // minutes 0-59
                    bw.WriteUInt32(frameTimestamp.Minute);
                    // seconds 0-59
                    bw.WriteUInt32(frameTimestamp.Second);
                }

                body = ms.ToArray();
            }

            return body;
        }

        public byte[] GetNoFramesTagBytes(DateTime frameTimestamp)
        {
            var body = GetTimestampBody(frameTimestamp);
            return GetTagBytes(0, NoFramesTagType, body);
        }
    }

    /// <summary>
    /// Holds the tag fields that GetTagBytes reads.
    /// </summary>
    public class FlvTag
    {
        byte[] _body;

        public FlvTag()
        {
        }

        /// <summary>
        /// Copies the first bodySize bytes of body, so bodySize must not exceed its length. A null
        /// body leaves Body null while BodySize keeps the given value.
        /// </summary>
        public FlvTag(byte dataType, int timestamp, int bodySize, byte[] body)
        {
            DataType = dataType;
            Timestamp = timestamp;
            BodySize = bodySize;
            if (null != body)
            {
                _body = new byte[bodySize];
                Buffer.BlockCopy(body, 0, _body, 0, bodySize);
            }
        }

        public byte[] Body { 
            get
            {
                return _body;
            }
            // Setting Body keeps BodySize in step with the new array; a null value throws.
            set
            {
                _body = value;
                BodySize = _body.Length;
            }
        }

        public int BodySize { get; set; }
        public byte DataType { get; set; }
        public int Timestamp { get; set; }
    }
}
