using System;
using System.Collections.Generic;

// The sample table boxes of ISO/IEC 14496-12 (8.6 and 8.7) under the names BoxParser gives them:
// stts MapBox, stsc TimeBox, stsz IndexBox, stco FlagBox, stss BufferBox, stsd ParentedBox,
// sdtp RatedBox.

/// <summary>
/// Decoding time to sample ('stts'): runs of samples that share one duration.
/// </summary>
public class MapBox : FullBox
{
    public class Entry
    {
        public uint SampleCount;
        public uint SampleDelta;
    }

    public MapBox(uint size, BoxStream stream)
        : base(size, Mp4BoxTypes.TimeToSampleType, 0ul, stream)
    {
        uint count = stream.ReadUInt32();
        // 16 bytes of header, version/flags and count; each entry takes 8.
        if (size < 16u || count > (size - 16u) / 8u)
            throw new Exception("INVALID_FORMAT");
        Entries = new List<Entry>((int)count);
        for (uint i = 0; i < count; i++)
            Entries.Add(new Entry { SampleCount = stream.ReadUInt32(), SampleDelta = stream.ReadUInt32() });
    }

    public List<Entry> Entries { get; private set; }

    public override void WriteContent(BoxStream stream)
    {
        stream.WriteUInt32((uint)Entries.Count);
        foreach (var entry in Entries)
        {
            stream.WriteUInt32(entry.SampleCount);
            stream.WriteUInt32(entry.SampleDelta);
        }
    }
}

/// <summary>
/// Sample to chunk ('stsc'): from FirstChunk (1-based) on, each chunk holds SamplesPerChunk
/// samples, until the next entry's first chunk.
/// </summary>
public class TimeBox : FullBox
{
    public class Entry
    {
        public uint FirstChunk;
        public uint SamplesPerChunk;
        public uint SampleDescriptionIndex;
    }

    public TimeBox(uint size, BoxStream stream)
        : base(size, Mp4BoxTypes.SampleToChunkType, 0ul, stream)
    {
        uint count = stream.ReadUInt32();
        if (size < 16u || count > (size - 16u) / 12u)
            throw new Exception("INVALID_FORMAT");
        Entries = new List<Entry>((int)count);
        for (uint i = 0; i < count; i++)
        {
            Entries.Add(new Entry
            {
                FirstChunk = stream.ReadUInt32(),
                SamplesPerChunk = stream.ReadUInt32(),
                SampleDescriptionIndex = stream.ReadUInt32()
            });
        }
    }

    public List<Entry> Entries { get; private set; }

    public override void WriteContent(BoxStream stream)
    {
        stream.WriteUInt32((uint)Entries.Count);
        foreach (var entry in Entries)
        {
            stream.WriteUInt32(entry.FirstChunk);
            stream.WriteUInt32(entry.SamplesPerChunk);
            stream.WriteUInt32(entry.SampleDescriptionIndex);
        }
    }
}

/// <summary>
/// Sample sizes ('stsz'). A non-zero SampleSize means every sample has that size and no table
/// follows; Entries then holds that size once for each sample, so it always lists every sample.
/// </summary>
public class IndexBox : FullBox
{
    public IndexBox(uint size, BoxStream stream)
        : base(size, Mp4BoxTypes.SampleSizeType, 0ul, stream)
    {
        SampleSize = stream.ReadUInt32();
        uint count = stream.ReadUInt32();
        if (SampleSize == 0 && (size < 20u || count > (size - 20u) / 4u))
            throw new Exception("INVALID_FORMAT");
        Entries = new List<uint>();
        for (uint i = 0; i < count; i++)
            Entries.Add(SampleSize != 0 ? SampleSize : stream.ReadUInt32());
    }

    public uint SampleSize { get; private set; }

    public List<uint> Entries { get; private set; }

    public override void WriteContent(BoxStream stream)
    {
        stream.WriteUInt32(SampleSize);
        stream.WriteUInt32((uint)Entries.Count);
        if (SampleSize == 0)
        {
            foreach (var entry in Entries)
                stream.WriteUInt32(entry);
        }
    }
}

/// <summary>
/// Chunk offsets ('stco'): the 32-bit file offset of each chunk, in chunk order.
/// </summary>
public class FlagBox : FullBox
{
    public FlagBox(uint size, BoxStream stream)
        : base(size, Mp4BoxTypes.ChunkOffsetType, 0ul, stream)
    {
        uint count = stream.ReadUInt32();
        if (size < 16u || count > (size - 16u) / 4u)
            throw new Exception("INVALID_FORMAT");
        Entries = new List<uint>((int)count);
        for (uint i = 0; i < count; i++)
            Entries.Add(stream.ReadUInt32());
    }

    public List<uint> Entries { get; private set; }

    public override void WriteContent(BoxStream stream)
    {
        stream.WriteUInt32((uint)Entries.Count);
        foreach (var entry in Entries)
            stream.WriteUInt32(entry);
    }
}

/// <summary>
/// Sync samples ('stss'): the numbers (1-based, ascending) of the samples that are key frames.
/// Without this box every sample is a sync sample.
/// </summary>
public class BufferBox : FullBox
{
    public BufferBox(uint size, BoxStream stream)
        : base(size, Mp4BoxTypes.SyncSampleType, 0ul, stream)
    {
        uint count = stream.ReadUInt32();
        if (size < 16u || count > (size - 16u) / 4u)
            throw new Exception("INVALID_FORMAT");
        Entries = new List<uint>((int)count);
        for (uint i = 0; i < count; i++)
            Entries.Add(stream.ReadUInt32());
    }

    public List<uint> Entries { get; private set; }

    public bool IsSyncSample(uint sampleNumber)
    {
        return Entries.BinarySearch(sampleNumber) >= 0;
    }

    public override void WriteContent(BoxStream stream)
    {
        stream.WriteUInt32((uint)Entries.Count);
        foreach (var entry in Entries)
            stream.WriteUInt32(entry);
    }
}

/// <summary>
/// Sample descriptions ('stsd'): a count and that many sample entry boxes. The entries are read
/// with 'stsd' pushed as the parent type, so BoxParser builds them as sample entries.
/// </summary>
public class ParentedBox : FullBox
{
    public ParentedBox(uint size, BoxStream stream, BoxParser parser)
        : base(size, Mp4BoxTypes.SampleDescriptionType, 0ul, stream)
    {
        uint count = stream.ReadUInt32();
        Entries = new List<Mp4Box>();
        long remaining = (long)size - 16;
        parser.PushParent(Mp4BoxTypes.SampleDescriptionType);
        for (uint i = 0; i < count; i++)
        {
            Mp4Box entry = parser.ParseBox(stream, ref remaining);
            if (entry == null)
                break;
            Entries.Add(entry);
        }
        parser.PopParent();
    }

    public List<Mp4Box> Entries { get; private set; }

    public override void WriteContent(BoxStream stream)
    {
        stream.WriteUInt32((uint)Entries.Count);
        foreach (var entry in Entries)
            entry.Write(stream);
    }
}

/// <summary>
/// Independent and disposable samples ('sdtp'): one byte of dependency flags for each sample.
/// </summary>
public class RatedBox : FullBox
{
    public RatedBox(uint size, BoxStream stream)
        : base(size, Mp4BoxTypes.SampleDependencyTypeType, 0ul, stream)
    {
        if (size < 12u)
            throw new Exception("INVALID_FORMAT");
        Entries = new byte[size - 12u];
        stream.ReadBytes(Entries, Entries.Length);
    }

    public byte[] Entries { get; private set; }

    public override void WriteContent(BoxStream stream)
    {
        stream.WriteBytes(Entries, Entries.Length);
    }
}
