/*
 * Turns a zero-based page index into a PageInfo holding byte offset, size, timing and key-frame
 * flag, using tables found as children of one BoxNode. The constructor looks each table up once.
 * BuildPageInfo then asks PageLocator for the chunk and the count of earlier samples in it, takes
 * that chunk's start offset, and adds the sizes of those earlier samples. Decode time and duration
 * come from OffsetResolver, and when an ExtraDataProvider table exists its value is added to give
 * the presentation time. A table that is absent leaves its property null, which the counts,
 * GetEntry and the key-frame and presentation-time steps treat as defaults.
 */
using System;

public class PageIndexReader : PageIndexReaderBase
{
    private AlternateHashCalculator _alternateHashCalculator;
    private ExtraDataProvider _extraDataProvider;
    private BoxStream _byteSource;
    private ChunkOffsetBox _hashCalculator;
    private PageLocator _pageLocator;
    private ChildListBox _entryList;
    private SyncSampleBox _flagReader;
    private SampleSizeBox _sizeTable;
    private SampleToChunkBox _offsetResolver;

    /// <summary>
    /// Each FindChild result is stored as is, so a table missing from the node leaves its property
    /// null. BuildPageInfo needs at least one of the two offset tables.
    /// </summary>
    public PageIndexReader(BoxNode node, BoxStream stream) {
        ByteSource = stream;
        PageLocator = node.FindChild<PageLocator>(BoxType.PageLocator);
        HashCalculator = node.FindChild<ChunkOffsetBox>(BoxType.ChunkOffset);
        SizeTable = node.FindChild<SampleSizeBox>(BoxType.SampleSize);
        OffsetResolver = node.FindChild<SampleToChunkBox>(BoxType.SampleToChunk);
        ExtraDataProvider = node.FindChild<ExtraDataProvider>(BoxType.ExtraData);
        EntryList = node.FindChild<ChildListBox>(BoxType.EntryList);
        FlagReader = node.FindChild<SyncSampleBox>(BoxType.SyncSample);
        AlternateHashCalculator = node.FindChild<AlternateHashCalculator>(BoxType.ChunkOffset64);
    }

    public override PageInfo BuildPageInfo(int index) {
        uint chunkIndex, samplesBefore, descriptionIndex;
        ulong offset;
        PageInfo info = new PageInfo();
        if (HashCalculator == null && AlternateHashCalculator == null) {
            throw new Exception("INVALID_FORMAT");
        }
        // The tables below are addressed one-based, so caller index 4 becomes 5 here, and that
        // value is used for every lookup that follows.
        index++;
        PageLocator.Locate((uint)index, out chunkIndex, out samplesBefore, out descriptionIndex);
        // Guards the loop start index - samplesBefore, which would wrap around as a uint if
        // samplesBefore exceeded index.
        if (samplesBefore > index) {
            throw new Exception("ERROR_INTERNAL");
        }
        try {
            if (HashCalculator != null) {
                offset = HashCalculator.GetOffset(chunkIndex);
            } else {
                offset = AlternateHashCalculator.GetOffset((int)chunkIndex);
            }
        } catch {
            return null;
        }
        // For example, index 5 with samplesBefore 2 adds the sizes of samples 3 and 4 to the chunk
        // start, giving the start of sample 5.
        for (uint sample = (uint)index - samplesBefore; sample < index; sample++) {
            uint size = SizeTable.GetSampleSize(sample);
            offset += size;
        }
        // Stored zero-based.
        info.DescriptionIndex = descriptionIndex - 1u;
        uint extra = 0u;
        ulong decodeTime = 0ul;
        uint duration = 0u;
        OffsetResolver.FindRun(index, out decodeTime, out duration);
        info.Duration = duration;
        info.DecodeTime = decodeTime;
        if (ExtraDataProvider == null) {
            info.PresentationTime = decodeTime;
        } else {
            extra = ExtraDataProvider.GetValue((uint)index);
            info.PresentationTime = decodeTime + extra;
        }
        uint sampleSize = SizeTable.GetSampleSize((uint)index);
        info.Size = (int)sampleSize;
        // Without a sync table every page counts as a key frame.
        if (FlagReader == null) {
            info.IsKeyFrame = true;
        } else {
            info.IsKeyFrame = FlagReader.ContainsEntry((uint)index);
        }
        info.Offset = (int)offset;
        info.Stream = ByteSource;
        return info;
    }

    public override ChildBox GetEntry(int index) {
        if (EntryList == null) {
            return null;
        }
        return EntryList.GetChild(index);
    }

    public AlternateHashCalculator AlternateHashCalculator {
        get { return _alternateHashCalculator; }
        set { _alternateHashCalculator = value; }
    }

    public ExtraDataProvider ExtraDataProvider {
        get { return _extraDataProvider; }
        set { _extraDataProvider = value; }
    }

    /// <summary>
    /// Zero when no size table was found.
    /// </summary>
    public override int PageCount {
        get {
            if (SizeTable == null) {
                return 0;
            }
            return (int)SizeTable.SampleCount;
        }
    }

    public override int EntryCount {
        get {
            if (EntryList == null) {
                return 0;
            }
            return EntryList.Children.Count;
        }
    }

    public BoxStream ByteSource {
        get { return _byteSource; }
        set { _byteSource = value; }
    }

    public ChunkOffsetBox HashCalculator {
        get { return _hashCalculator; }
        set { _hashCalculator = value; }
    }

    public PageLocator PageLocator {
        get { return _pageLocator; }
        set { _pageLocator = value; }
    }

    public ChildListBox EntryList {
        get { return _entryList; }
        set { _entryList = value; }
    }

    public SyncSampleBox FlagReader {
        get { return _flagReader; }
        set { _flagReader = value; }
    }

    public SampleSizeBox SizeTable {
        get { return _sizeTable; }
        set { _sizeTable = value; }
    }

    public SampleToChunkBox OffsetResolver {
        get { return _offsetResolver; }
        set { _offsetResolver = value; }
    }
}
