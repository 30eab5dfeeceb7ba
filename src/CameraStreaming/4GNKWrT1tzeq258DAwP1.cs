/*
 * Parses binary stream metadata out of received byte buffers and holds command descriptors.
 * StreamFrameInfo decodes one fixed-layout big-endian record found at a given index.
 * FrameIndexPacket lets PacketBase handle the common header, then reads a big-endian tag and
 * allocates an Entries array sized by ItemCount; it does not fill that array. CommandPacket only
 * stores a command and subcommand, an expected size, a buffer, a response flag and two callbacks,
 * all passed in through its constructor.
 */
namespace CameraStreaming
{
    using System;
    using Gardalor.RealTimeFrameProviding;
    using StreamHelpers; 

    public class StreamFrameInfo
    {
        public int Timestamp;
        public byte FrameKind;
        public int DataSize;
        public int SequenceNumber;
        public int OffsetX;
        public int OffsetY;
        public int Checksum;

        /// <summary>
        /// Fields sit at fixed big-endian offsets from idx: 0–3 timestamp, 4 kind, 5–7 a 24-bit
        /// size, 10–11 sequence number, 12–15 and 16–19 offsets, 20–23 checksum; bytes 8–9 are
        /// skipped, and idx+23 must lie inside the array. A first byte of 0x80 or more makes the
        /// int fields negative.
        /// </summary>
        public StreamFrameInfo(byte[] received, int idx)
        {
            Timestamp = received[idx] << 24 | received[idx + 1] << 16 | received[idx + 2] << 8 | received[idx + 3];
            FrameKind = received[idx + 4];
            DataSize = received[idx + 5] << 16 | received[idx + 6] << 8 | received[idx + 7];
            SequenceNumber = received[idx + 10] << 8 | received[idx + 11];
            OffsetX = received[idx + 12] << 24 | received[idx + 13] << 16 | received[idx + 14] << 8 | received[idx + 15];
            OffsetY = received[idx + 16] << 24 | received[idx + 17] << 16 | received[idx + 18] << 8 | received[idx + 19];
            Checksum = received[idx + 20] << 24 | received[idx + 21] << 16 | received[idx + 22] << 8 | received[idx + 23];
        }
    }
    public class FrameIndexPacket : PacketBase
    {
        public int Tag;
        public long Duration;
        public int Width;
        public int Height;
        public int Format;
        public StreamFrameInfo[] Entries;

        /// <summary>
        /// Entries is allocated after the base constructor has run, so ItemCount must already be
        /// set by then; every slot starts null.
        /// </summary>
        public FrameIndexPacket(byte[] received, int offset, int length) : base(received, offset, length)
        {
            PacketCode = 200;
            Tag = received[offset + 4] << 24 | received[offset + 5] << 16 | received[offset + 6] << 8 | received[offset + 7];
            Entries = new StreamFrameInfo[ItemCount];
        }
    }
    public class CommandPacket
    {
        public ushort MessageId;
        public byte Command;
        public byte SubCommand;
        public int Length;
        public byte[] Payload;
        public bool IsResponse;
        public bool IsEnabled = true;
        public Action<byte[], bool> OnPayloadReceived;
        public Action<byte[]> OnRawReceived;
        /// <summary>
        /// Parameter names differ from the fields they fill: threadNum goes to Command, pkgNum to
        /// SubCommand, varLength to IsResponse, cFuncToSend to OnPayloadReceived and cFuncToSkip to
        /// OnRawReceived; MessageId stays 0.
        /// </summary>
        public CommandPacket(byte threadNum, byte pkgNum, int sizeToRead, byte[] buffer, bool varLength, Action<byte[], bool> cFuncToSend, Action<byte[]> cFuncToSkip)
        {
            Command = threadNum;
            SubCommand = pkgNum;
            Length = sizeToRead;
            Payload = buffer;
            IsResponse = varLength;
            OnPayloadReceived = cFuncToSend;
            OnRawReceived = cFuncToSkip;
        }
    }
}
