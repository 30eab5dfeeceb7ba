using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor;

/// <summary>
/// Cuts a frame's fragments into datagrams of at most the given size. Each datagram starts with the header the
/// client's FrameHeaderParser reads (five little-endian Int32: the frame's group id, the number of datagrams of the
/// frame, this datagram's number, its fragment's number and its fragment's length) followed by the next stretch of
/// its fragment. The datagrams come from the memory manager; the caller disposes them.
/// </summary>
public class UdpPacketizer
{
    private readonly IBytesMemoryManager _memoryManager;
    private readonly int _payloadSize;
    private int _lastGroupId;

    public UdpPacketizer(IBytesMemoryManager memoryManager, int maxPacketSize)
    {
        _memoryManager = memoryManager;
        _payloadSize = maxPacketSize - FrameHeaderParser.HeaderSize;
    }

    public List<IReferencedBytes> ConvertFragmentsToByte(List<ReusableArray<byte>> fragments)
    {
        var groupId = Interlocked.Increment(ref _lastGroupId);
        var partsCount = 0;
        foreach (var fragment in fragments)
            partsCount += Math.Max(1, (fragment.Length + _payloadSize - 1) / _payloadSize);

        var packets = new List<IReferencedBytes>(partsCount);
        var partIndex = 0;
        for (int fragmentIndex = 0; fragmentIndex < fragments.Count; fragmentIndex++)
        {
            var fragment = fragments[fragmentIndex];
            var offset = 0;
            do
            {
                var length = Math.Min(_payloadSize, fragment.Length - offset);
                var packet = _memoryManager.CreateReferencedBytes(FrameHeaderParser.HeaderSize + length);
                WriteInt(packet, 0, groupId);
                WriteInt(packet, 4, partsCount);
                WriteInt(packet, 8, partIndex++);
                WriteInt(packet, 12, fragmentIndex);
                WriteInt(packet, 16, fragment.Length);
                Buffer.BlockCopy(fragment.Data, fragment.Offset + offset, packet.Buffer, packet.Offset + FrameHeaderParser.HeaderSize, length);
                packets.Add(packet);
                offset += length;
            }
            while (offset < fragment.Length);
        }
        return packets;
    }

    private static void WriteInt(IReferencedBytes packet, int position, int value)
    {
        var bytes = BitConverter.GetBytes(value);
        Buffer.BlockCopy(bytes, 0, packet.Buffer, packet.Offset + position, 4);
    }
}
