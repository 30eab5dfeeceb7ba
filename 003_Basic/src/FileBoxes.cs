/*
 * Holds a full box of (sample count, offset) runs, reads them from a stream and looks up the
 * offset for a 1-based sample index. Offsets read with the top bit set are treated as negative,
 * and all offsets are then shifted up so the most negative one becomes zero. Lookups remember the
 * last matching run in a SeekState, so calls with rising sample indexes resume there instead of
 * scanning from the first run.
 */
using System;
using System.Collections.Generic;

public class SampleTable : FullBox {
    SeekState m_seekState;
    List<SampleEntry> m_entries;

    public SampleTable() : base(16, Mp4BoxTypes.CompositionOffsetType) {
        m_seekState = new SeekState();
        Entries = new List<SampleEntry>();
    }


    public SampleTable(uint size, BoxStream file) : base(size, Mp4BoxTypes.CompositionOffsetType, 0UL, file) {
        m_seekState = new SeekState();
        var length = file.ReadUInt32();
        // Each run takes 8 bytes, so a count larger than the remaining bytes divided by 8 is
        // rejected before anything is allocated.
        if (length > (file.Length - file.Position) / 8)
            throw new Exception("INVALID_FORMAT");
        Entries = new List<SampleEntry>((int)length);
        var bytes = new byte[(int)length * 8];
        file.ReadBytes(bytes, (int)length * 8);
        var negative = false;
        var smallest = 0;
        for (int i = 0; i < length; i++) {
            Entries.Add(new SampleEntry());
            Entries[i].SampleCount = ByteConverter.BytesToUInt32(bytes, i * 8);
            var entry = ByteConverter.BytesToUInt32(bytes, (i * 8) + 4);
            if ((entry & 0x80000000) != 0) {
                negative = true;
                var ientry = (int)entry;
                if (ientry < smallest) smallest = ientry;
            }
            Entries[i].SampleOffset = entry;
        }

        // Subtracting the most negative value raises every offset by its magnitude, e.g. 10 and -5
        // become 15 and 0.
        if (negative) for (int i = 0; i < length; i++) Entries[i].SampleOffset -= (uint)smallest;
    }


    public UInt32 GetSampleOffset(UInt32 sampleIndex) {
        if (sampleIndex == 0)
            throw new Exception("OUT_OF_RANGE");

        UInt32 currentEntry = 0;
        UInt32 currentSampleIndex = 0;

        // FirstSampleIndex counts the samples before the cached run. With runs of 3 and 2 samples,
        // index 4 ends in run 1 with 3 samples before it, and a later call for 5 starts at run 1;
        // an index past the last run throws.
        if (sampleIndex >= m_seekState.FirstSampleIndex) {
            currentEntry = m_seekState.EntryIndex;
            currentSampleIndex = m_seekState.FirstSampleIndex;
        }

        for (UInt32 i = currentEntry; i < Entries.Count; i++) {
            var entry = Entries[(int)i];
            if (sampleIndex <= currentSampleIndex + entry.SampleCount) {
                var sampleOffset = entry.SampleOffset;
                m_seekState.EntryIndex = i;
                m_seekState.FirstSampleIndex = currentSampleIndex;
                return sampleOffset;
            }

            currentSampleIndex += entry.SampleCount;
        }

        throw new Exception("OUT_OF_RANGE");
    }


    public List<SampleEntry> Entries {
        get { return m_entries; }
        set { m_entries = value; }
    }


    private class SeekState {
        public UInt32 EntryIndex;
        public UInt32 FirstSampleIndex;
    }
}


public class SampleEntry {
    UInt32 m_sampleCount;
    UInt32 m_sampleOffset;


    public SampleEntry() { }


    public SampleEntry(UInt32 sampleCount, UInt32 sampleOffset) {
        SampleCount = sampleCount;
        SampleOffset = sampleOffset;
    }


    public UInt32 SampleCount {
        get { return m_sampleCount; }
        set { m_sampleCount = value; }
    }


    public UInt32 SampleOffset {
        get { return m_sampleOffset; }
        set { m_sampleOffset = value; }
    }
}
