/*
 * Splits data into consecutive chunks of at most chunkSize bytes and puts each chunk in its own
 * packet with payload type 0, the marker set and a shared timestamp. The ref sequence number goes
 * up by one per chunk, and empty data yields no packets.
 */
using Gardalor;
using System;
using System.Linq;

class SingleNalPacketizer {
    public static ReferencedEnumerable<RtpPacket> PacketizeChunks(IReferencedBytes data, ref UInt16 sequenceNumber, UInt32 timestamp, int chunkSize = 1440) {
        using (var packets = new ReferencedList<RtpPacket>()) {
            for (var offset = 0; offset < data.Length;) {
                int length = Math.Min(chunkSize, data.Length - offset);
                using (var chunk = data.CreateSubReferencedBytes(offset, length))
                using (var packet = new RtpPacket(0x00, true, sequenceNumber, timestamp, 0, chunk)) packets.Add(packet);
                sequenceNumber++;
                offset += length;
            }
            return packets.CreateReferencedListCopy();
        }
    }
}
