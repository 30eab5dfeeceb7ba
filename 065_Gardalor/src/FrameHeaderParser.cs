using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;

/// <summary>
/// Reads the datagrams of a multicast frame as the server's UdpPacketizer writes them: each starts with five
/// little-endian Int32 (the frame's group id, the number of datagrams of the frame, the datagram's number, its
/// fragment's number and its fragment's length), then a stretch of that fragment.
/// </summary>
public class FrameHeaderParser
{
    public const int HeaderSize = 20;

    private readonly int _maxPacketSize;

    public FrameHeaderParser(IBytesMemoryManager memoryManager, int maxPacketSize)
    {
        _maxPacketSize = maxPacketSize;
    }

    public static void ReadHeader(IReferencedBytes packet, ref int groupId, ref int partsCount, ref int partIndex, ref int fragmentIndex, ref int fragmentLength)
    {
        if (packet.Length < HeaderSize)
            throw new ArgumentException("Пакет короче заголовка.", nameof(packet));
        groupId = BitConverter.ToInt32(packet.Buffer, packet.Offset);
        partsCount = BitConverter.ToInt32(packet.Buffer, packet.Offset + 4);
        partIndex = BitConverter.ToInt32(packet.Buffer, packet.Offset + 8);
        fragmentIndex = BitConverter.ToInt32(packet.Buffer, packet.Offset + 12);
        fragmentLength = BitConverter.ToInt32(packet.Buffer, packet.Offset + 16);
    }

    /// <summary>
    /// Puts the fragments of one frame back together from all its datagrams (in any order).
    /// </summary>
    public IEnumerable<ReusableArray<byte>> SplitFragments(IReferencedBytes[] packets)
    {
        var parts = packets.Select(packet =>
        {
            if (packet.Length > _maxPacketSize)
                throw new ArgumentException("Пакет длиннее допустимого.", nameof(packets));
            int groupId = 0, partsCount = 0, partIndex = 0, fragmentIndex = 0, fragmentLength = 0;
            ReadHeader(packet, ref groupId, ref partsCount, ref partIndex, ref fragmentIndex, ref fragmentLength);
            return new { Packet = packet, PartIndex = partIndex, FragmentIndex = fragmentIndex, FragmentLength = fragmentLength };
        }).OrderBy(part => part.PartIndex);

        foreach (var fragmentParts in parts.GroupBy(part => part.FragmentIndex))
        {
            var data = new byte[fragmentParts.First().FragmentLength];
            var offset = 0;
            foreach (var part in fragmentParts)
            {
                var length = part.Packet.Length - HeaderSize;
                Buffer.BlockCopy(part.Packet.Buffer, part.Packet.Offset + HeaderSize, data, offset, length);
                offset += length;
            }
            yield return new ReusableArray<byte>(data);
        }
    }
}
