/*
 * Stores 64-bit chunk offsets, built from an array or read from a BoxStream as a 32-bit count and
 * that many 64-bit values; WriteContent writes that same layout back.
 */
using System.Collections.Generic;

public class ChunkOffset64Box : FullBox
{
    List<ulong> offsets;

    public ChunkOffset64Box(ulong[] chunkOffsets)
        : base(16 + (uint)chunkOffsets.Length * 8u, Mp4BoxTypes.ChunkOffset64Type)
    {
        Offsets = new List<ulong>(chunkOffsets);
    }

    public ChunkOffset64Box(uint size, BoxStream stream)
        : base(size, Mp4BoxTypes.ChunkOffset64Type, (ulong)(0), stream)
    {
        uint count = stream.ReadUInt32();
        // Caps the stored count at what size can hold: size 40 allows at most 3 entries.
        if (count > (size - 16) / 8)
        {
            count = (size - 16) / 8;
        }

        Offsets = new List<ulong>((int)count);
        for (int i = 0; i < count; i++)
        {
            Offsets.Add(stream.ReadUInt64());
        }
    }

    public ulong GetOffset(int chunkNumber)
    {
        // Chunk numbers are one-based, so chunk 1 returns Offsets[0].
        return Offsets[chunkNumber - 1];
    }

    public override void WriteContent(BoxStream stream)
    {
        stream.WriteUInt32(EntryCount);
        for (int i = 0; i < EntryCount; i++)
        {
            stream.WriteUInt64(Offsets[i]);
        }
    }

    public List<ulong> Offsets
    {
        get
        {
            return offsets;
        }
        set
        {
            offsets = value;
        }
    }

    public uint EntryCount
    {
        get
        {
            return (uint)(Offsets.Count);
        }
    }
}
