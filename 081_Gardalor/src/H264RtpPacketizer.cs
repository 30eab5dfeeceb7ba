/*
 * Turns one NAL unit into RTP packets with payload type 98. A unit whose body after its two header
 * bytes fits in 1440 bytes goes out as one packet, and larger units are split into fragments. Each
 * fragment holds a two-byte payload header built once from the unit's first two bytes, then a
 * one-byte fragment header with the type bits taken from the first byte, then up to 1440 body
 * bytes. The ref sequence number goes up by one per packet.
 */
using Gardalor;
using System;
using System.Linq;

class H264RtpPacketizer {
    private const int PayloadTypeNumber = 98;
    private const int PayloadHeaderSize = 2;
    private const int FragmentHeaderSize = 3;
    private const int MaxFragmentSize = 1440;

    public static ReferencedEnumerable<RtpPacket> Packetize(IBytesMemoryManager memoryManager, IReferencedBytes nalUnit, ref UInt16 sequenceNumber, UInt32 timestamp, bool marker) {
        // For example, a 1442-byte unit has a 1440-byte body and is sent whole, while a 1443-byte
        // unit is fragmented.
        if (nalUnit.Length - PayloadHeaderSize > MaxFragmentSize) {
            return Fragment(memoryManager, nalUnit, ref sequenceNumber, timestamp, marker);
        }
        using (var packet = new RtpPacket(PayloadTypeNumber, marker, sequenceNumber, timestamp, 0, nalUnit))
        using (var packets = new ReferencedList<RtpPacket>() { packet })
        {
            sequenceNumber++;
            return packets.CreateReferencedListCopy();
        }
    }
    private static ReferencedList<RtpPacket> Fragment(IBytesMemoryManager memoryManager, IReferencedBytes nalUnit, ref UInt16 sequenceNumber, UInt32 timestamp, bool marker) {
        using (var packets=new ReferencedList<RtpPacket>()) {
            using(var payloadHeader=CreatePayloadHeader(memoryManager,nalUnit)) {
                // The loop starts past the two header bytes and advances by each fragment's body
                // length. For example, a 3000-byte unit gives offsets 2, 1442 and 2882, with
                // bodies of 1440, 1440 and 118 bytes.
                for (int offset=PayloadHeaderSize;offset<nalUnit.Length; ) {
                    using(var packet = CreateFragment(memoryManager,payloadHeader,nalUnit,offset,marker,sequenceNumber,timestamp))
                    {
                        packets.Add(packet);
                        offset += packet.Payload.Length - FragmentHeaderSize;
                    }
                    sequenceNumber++;
                }
                return packets.CreateReferencedListCopy();
            }
        }
    }
    private static RtpPacket CreateFragment(IBytesMemoryManager memoryManager, IReferencedBytes payloadHeader, IReferencedBytes nalUnit, Int32 offset, bool marker, UInt16 sequenceNumber, UInt32 timestamp) {
        byte nalType = (byte)(((nalUnit[0]) >> 1) & 0x3F);
        int remaining = (nalUnit.Length - offset);
        int fragmentSize = Math.Min(MaxFragmentSize, remaining);
        int packetSize = (FragmentHeaderSize + fragmentSize);
        using (var fragment = memoryManager.CreateReferencedBytes(packetSize)) {
            bool isStart = offset == PayloadHeaderSize;
            // Fragment is only entered when the body exceeds 1440 bytes, so the first fragment is
            // never also the last and the start-before-end choice in CreateFragmentHeader never
            // drops an end bit.
            bool isEnd = (offset + MaxFragmentSize) >= nalUnit.Length;
            byte fragmentHeader = CreateFragmentHeader(nalType, isStart, isEnd);
            fragment[0] = payloadHeader[0];
            fragment[1] = payloadHeader[1];
            fragment[2] = fragmentHeader;
            Buffer.BlockCopy(nalUnit.Buffer, nalUnit.Offset + offset, fragment.Buffer, fragment.Offset + FragmentHeaderSize, fragmentSize);
            bool fragmentMarker = isEnd & marker;
            return new RtpPacket(PayloadTypeNumber, fragmentMarker, sequenceNumber, timestamp, 0, fragment);
        }
    }
    private static IReferencedBytes CreatePayloadHeader(IBytesMemoryManager memoryManager, IReferencedBytes nalUnit) {
        var header=memoryManager.CreateReferencedBytes(PayloadHeaderSize);
        var first = nalUnit[0];
        // Keeps bits 0x81 of the first byte and ORs in 98 where the type bits sit.
        header[0] = (byte)((first & 0x81) | PayloadTypeNumber);
        header[1] = nalUnit[1];
        return header;
    }
    private static byte CreateFragmentHeader(byte nalType, bool isStart, bool isEnd) {
        byte header = nalType;
        if (isStart) {
            header = (byte)(0x80|(byte)nalType);
        } else if (isEnd) {
            header = (byte)(0x40 | (byte)nalType);
        }
        return header;
    }
}
