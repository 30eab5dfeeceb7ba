/*
 * Holds one RTP packet's header fields and payload, and writes the packet out as an interleaved
 * frame for a stream connection. The constructor stores the reference returned by
 * CreateReferencedBytesCopy, and Dispose releases it. CreateReferencedCopy builds a new packet
 * with the same header and flag fields.
 */
using Gardalor;

using System;

public class RtpPacket : IDisposable, IReferencedData {
    public static int DefaultBufferSize = 0x48;
    public static int RtpHeaderSize = 12;
    public byte ChannelId;
    public bool IsKeyFrame;
    public bool IsDiscardable;
    public byte Priority;
    public bool Marker;
    public readonly byte PayloadType;
    public readonly ushort SequenceNumber;
    public uint Timestamp;
    public uint Ssrc;
    public IReferencedBytes Payload;
    public Int32 HeaderLength = 12;
    public RtpPacket(byte payloadType, bool marker, UInt16 sequenceNumber, UInt32 timestamp, UInt32 ssrc, IReferencedBytes payload) {
        this.PayloadType = payloadType;
        this.Marker = marker;
        this.SequenceNumber = sequenceNumber;
        this.Timestamp = timestamp;
        this.Ssrc = ssrc;
        this.Payload = payload.CreateReferencedBytesCopy();
    }
    public void Dispose() {
        // A using block on a null Payload does nothing, so Dispose does not throw in that case.
        using(this.Payload) { }
    }
    public IReferencedData CreateReferencedCopy() {
        return new RtpPacket(this.PayloadType, this.Marker, this.SequenceNumber, this.Timestamp, this.Ssrc, this.Payload)
        {
            ChannelId = this.ChannelId,
            IsKeyFrame = this.IsKeyFrame,
            IsDiscardable = this.IsDiscardable,
            Priority = this.Priority, 
            HeaderLength = this.HeaderLength
        };
    }
    public IReferencedBytes Serialize(IBytesMemoryManager memoryManager, byte channel) {
        // length counts the fixed 12-byte RTP header plus the payload and is written as its low 16
        // bits, big-endian, after the '$' (0x24) byte and the channel. For example, a 100-byte
        // payload gives length 112 and a 116-byte frame.
        var length = 12 + Payload.Length;
        var result = memoryManager.CreateReferencedBytes(4 + length);
        result[0] = 0x24;
        result[1] = channel;
        result[2] = (byte)(length >> 8);
        result[3] = (byte)length;
        // 0x80 sets version 2 with no padding, no extension and no CSRC entries.
        result[4] = 0x80;
        result[5] = (byte)(PayloadType & 0x7F);
        if(Marker) {
            result[5] = (byte)(result[5] | 0x80);
        }
        result[6] = (byte)(SequenceNumber >> 8);
        result[7] = (byte)SequenceNumber;
        result[8] = (byte)(Timestamp >> 24);
        result[9] = (byte)(Timestamp >> 16);
        result[10] = (byte)(Timestamp >> 8);
        result[11] = (byte)Timestamp;
        result[12] = (byte)(Ssrc >> 24);
        result[13] = (byte)(Ssrc >> 16);
        result[14] = (byte)(Ssrc >> 8);
        result[15] = (byte)Ssrc;
        Buffer.BlockCopy(Payload.Buffer, Payload.Offset, result.Buffer, result.Offset + 12 + 4, Payload.Length);
        return result;
    }
}
