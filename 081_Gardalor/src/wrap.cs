/*
 * Splits a byte buffer into RTP packets, either as plain slices or, for an H.264 NAL unit, whole
 * or as FU-A fragments. Both methods take the sequence number by ref and increment it once per
 * packet, so back-to-back calls keep numbering, and a ushort wraps from 65535 to 0. Each packet is
 * built inside using blocks and added to a local ReferencedList. The method returns
 * CreateReferencedListCopy of that list, and the local list is disposed on exit.
 */
using Gardalor;
using Packet = RtpPacket;

class RtpPacketizer {
    /// <summary>
    /// Every packet has payload type 0, the marker set and timestamp 0. A 3000-byte request with an
    /// MTU of 1440 gives slices of 1440, 1440 and 120 bytes and advances seq by 3. An empty request
    /// yields no packets.
    /// </summary>
    static public ReferencedEnumerable<Packet> Packetize(
        IReferencedBytes request, ref ushort seq, uint ssrc, int interportmtu = 1440) {
        using (ReferencedList<Packet> ret = new ReferencedList<Packet>()) {
            int offset = 0;
            while (offset < request.Length) {
                int packetSize = System.Math.Min(interportmtu, request.Length - offset);
                using (IReferencedBytes referencedBytes = request.CreateSubReferencedBytes(offset, packetSize)) {
                    using (Packet packet = new Packet(0, true, seq, ssrc, 0, referencedBytes)) {
                        ret.Add(packet);
                    }
                }
                ++seq;
                offset += packetSize;
            }
            return ret.CreateReferencedListCopy();
        }
    }
}

class NalFragmenter {
    static public ReferencedEnumerable<Packet> FragmentNal(IBytesMemoryManager mem, IReferencedBytes bytes, ref ushort seq, uint ssrc, int interportmtu = 1440) {
        int offset = 0;
        using (ReferencedList<Packet> retVal = new ReferencedList<Packet>()) {
            // A NAL of more than interportmtu + 1 bytes is sent as FU-A fragments; a smaller one goes
            // out whole in a single packet.
            if (bytes.Length > interportmtu + 1) {
                // The NAL header byte is consumed and not copied into any fragment. Its F and NRI
                // bits (0xe0) go into every FU indicator, with type 28 marking FU-A, and its type
                // bits (0x1f) go into every FU header.
                byte Nalu_type = bytes[offset++];
                byte F_NRI_FU_A_Start = (byte)((uint)Nalu_type & 0xe0);
                byte Type_NALU = (byte)((uint)Nalu_type & 0x1f);
                byte F_NRI_FU_A_Mid = (byte)((uint)F_NRI_FU_A_Start | 28);
                bool useMark = false;

                while (offset < bytes.Length) {
                    // The buffer holds two header bytes plus up to interportmtu payload bytes.
                    using (IReferencedBytes source = mem.CreateReferencedBytes(interportmtu + 2)) {
                        int start = 0;
                        // Offset is 1 only on the first pass, which sets the start bit 0x80.
                        // Because the length exceeds interportmtu+1, the first fragment can never
                        // also be the last.
                        if (offset == 1) {
                            source[start++] = F_NRI_FU_A_Mid;
                            source[start++] = (byte)(128 | Type_NALU);  //Start
                        }
                        else if (offset + interportmtu >= bytes.Length) {
                            source[start++] = F_NRI_FU_A_Mid;
                            source[start++] = (byte)(64 | Type_NALU);   //End
                            useMark = true;
                        }
                        else {
                            source[start++] = F_NRI_FU_A_Mid;
                            source[start++] = Type_NALU;
                        }

                        int size = interportmtu;
                        // Only the last fragment is shorter than interportmtu.
                        if (bytes.Length < offset + interportmtu) {
                            size = bytes.Length - offset;
                        }
                        System.Buffer.BlockCopy(bytes.Buffer, bytes.Offset + offset, source.Buffer, source.Offset + start, size);
                        start += size;

                        // Trims the packet to the header bytes plus the bytes actually copied.
                        using (IReferencedBytes blocked = source.CreateSubReferencedBytes(0, start)) {
                            using (Packet packet = new Packet(96, useMark, seq, ssrc, 0, blocked)) {     // 96 - H264 type;
                                retVal.Add(packet);
                            }
                        }
                        ++seq;
                        offset += interportmtu;
                    }
                }
            } else {
                // A small NAL is sent with its header byte in one packet with the marker set, and
                // it can be up to interportmtu+1 bytes long.
                using (Packet packet = new Packet(96, true, seq, ssrc, 0, bytes)) {
                    retVal.Add(packet);
                }
                ++seq;
            }
            return retVal.CreateReferencedListCopy();
        }
    }
}
