/*
 * Wraps one NAL unit into RTP packets with payload type 0x60, sent either as a single packet or as
 * a run of FU-A fragments, and returns them in a copied referenced list. The caller's sequence
 * number goes up once per packet through the ref parameter. Every packet shares the given
 * timestamp and an SSRC of zero, and only the last fragment, or the single packet, can carry the
 * marker.
 */
using Gardalor;
using System;

class FuaRtpPacketizer {
    /// <summary>
    /// Units whose body after the header byte does not fit in one fragment are split with the
    /// header byte removed; smaller ones are sent whole, since one FU-A may not both start and
    /// end a unit. Example: 3000 bytes with size 1440 yield fragments of 1440, 1440 and 119
    /// body bytes.
    /// </summary>
    public static ReferencedEnumerable<RtpPacket> PacketizeFragmented(IBytesMemoryManager memoryManager, IReferencedBytes nalUnit, ref UInt16 sequenceNumber, UInt32 timestamp, int fragmentSize = 1440, bool marker = true) {
        int offset = 0;
        using (var packets = new ReferencedList<RtpPacket>())
        {
            // Fragmentation starts only above fragmentSize + 1 bytes, so with size 1440 a
            // 1441-byte unit still goes out whole.
            if (nalUnit.Length > fragmentSize + 1) {
                byte nalHeader = nalUnit[offset++];
                byte nri = (byte)(nalHeader & 0xE0);
                var nalType =(byte)( nalHeader & 0x1F);
                // The FU indicator keeps the NRI bits of the original header and sets type 28,
                // which marks the payload as FU-A.
                var indicator = (byte)(nri | 0x1c);
                bool fragmentMarker = false;
                for(;offset < nalUnit.Length; ) {
                    using (var buffer=memoryManager.CreateReferencedBytes(fragmentSize+2)) {
                        int position = 0;
                        // offset equals 1 only on the first pass, so only the first fragment gets
                        // the start bit 0x80 in its FU header.
                        if (offset == 1) {
                            buffer[position++] = indicator;
                            buffer[position++] = (byte)(0x80 | nalType);
                        }
                        else if (offset+fragmentSize>=nalUnit.Length) {
                            buffer[position++] = indicator;
                            buffer[position++] = (byte)(0x40 | nalType);
                            fragmentMarker = marker;
                        }
                        else {
                            buffer[position++] = indicator;
                            buffer[position++] = nalType;
                        }
                        Int32 length = fragmentSize;
                        // The final fragment carries only the bytes that remain, and the slice
                        // taken below trims the buffer to the bytes actually written.
                        if(nalUnit.Length<offset+fragmentSize) length=nalUnit.Length-offset;
                        Buffer.BlockCopy(nalUnit.Buffer, nalUnit.Offset + offset, buffer.Buffer, buffer.Offset + position, length);
                        position+=length;
                        using (var fragment=buffer.CreateSubReferencedBytes(0,position))
                        using (var packet = new RtpPacket(0x60, fragmentMarker, sequenceNumber, timestamp, 0, fragment)) packets.Add(packet);
                        sequenceNumber++;
                        offset += fragmentSize;
                    }
                }
            }
            else {
                using (var packet = new RtpPacket(0x60, marker, sequenceNumber, timestamp, 0, nalUnit)) packets.Add(packet);
                sequenceNumber++;
            }
            return packets.CreateReferencedListCopy();
        }
    }
}
