/// <summary>
/// Holds runs of samples that share one delta and turns a 1-based sample number into the offset
/// where that sample falls. FindRun walks Runs and adds up each run's count and count times delta.
/// A private RunCache holds the run of the last hit with its first sample and starting offset, so a
/// later, higher sample resumes there. The reading constructor loads (count, delta) pairs after a
/// bounds check, and WriteContent and Size use the same layout of 8 bytes per run after a 16-byte
/// base.
/// </summary>
public class SampleToChunkBox : Box
{
    private RunCache _cache;

    private System.Collections.Generic.List<SampleRun> _runs;

    public SampleToChunkBox() :
        base(16, BoxType._0vzq0dBEytq060eakcDlbyOfbD0)
    {
        _cache = new SampleToChunkBox.RunCache();
        Runs = new System.Collections.Generic.List<SampleRun>();
    }

    public SampleToChunkBox(uint size, BoxStream stream) :
            base(size, BoxType._0vzq0dBEytq060eakcDlbyOfbD0, 0, stream)
    {
        _cache = new SampleToChunkBox.RunCache();

        uint count = stream._HylaRGpW1qoVGGYZ0hN4P9LcwoN();
        // Each run takes 8 bytes, so size 40 allows at most 3 runs; the product is formed in ulong
        // so it can't overflow, and the first test keeps size - 16 from wrapping.
        if (size < 16u || (ulong)count * 8 > size - 16u)
        {
            throw new System.Exception("OUT_OF_RANGE");
        }
        Runs = new System.Collections.Generic.List<SampleRun>((int)count);

        for (int index = 0; index < count; index++)
        {
            uint sampleCount = stream._HylaRGpW1qoVGGYZ0hN4P9LcwoN();
            uint sampleDelta = stream._HylaRGpW1qoVGGYZ0hN4P9LcwoN();

            Runs.Add(new SampleRun(sampleCount, sampleDelta));
        }
    }

    public void FindRun(int sample, out ulong offset, out uint delta)
    {
        offset = 0;
        delta = 0;

        if (sample == 0)
        {
            throw new System.Exception("OUT_OF_RANGE");
        }

        int chunkIndex = 0;
        uint firstSample = 0;
        ulong runOffset = 0;

        // The cache is used only for a sample past its FirstSample; an earlier or equal sample
        // rescans from run 0, and a zeroed cache also starts there.
        if (sample > _cache.FirstSample)
        {
            chunkIndex = _cache.ChunkIndex;
            firstSample = _cache.FirstSample;
            runOffset = _cache.Offset;
        }

        for (int index = chunkIndex; index < Runs.Count; index++)
        {
            SampleRun run = Runs[index];
            if (sample <= firstSample + run.SampleCount)
            {
                // With runs (3,10) and (2,5) and sample 5, run 0 ends at 3, so firstSample becomes
                // 3 and runOffset 30; in run 1, 5 <= 5, giving offset 30 + (4 - 3) * 5 = 35 and
                // delta 5.
                offset = runOffset + ((ulong)(sample - 1) - firstSample) * run.SampleDelta;
                delta = run.SampleDelta;
                // The cache keeps the run's start rather than the sample's, so any later sample in
                // this run or a later run can resume here.
                _cache.ChunkIndex = index;
                _cache.FirstSample = firstSample;
                _cache.Offset = runOffset;
                return;
            }
            firstSample = firstSample + run.SampleCount;
            // The product is formed in ulong before it is added to the ulong total.
            runOffset = runOffset + (ulong)run.SampleCount * run.SampleDelta;
        }

        // The sample is past the total count of all runs.
        throw new System.Exception("OUT_OF_RANGE");
    }

    public override void WriteContent(BoxStream stream)
    {
        stream._I076KBrT346P2N4s8mUEkQbRgmh(RunCount);

        for (int index = 0; index < RunCount; index++)
        {
            stream._I076KBrT346P2N4s8mUEkQbRgmh(Runs[index].SampleCount);
            stream._I076KBrT346P2N4s8mUEkQbRgmh(Runs[index].SampleDelta);
        }
    }

    public System.Collections.Generic.List<SampleRun> Runs
    {
        get
        {
            return _runs;
        }

        private set
        {
            _runs = value;
        }
    }

    public uint RunCount
    {
        get
        {
            return (uint)Runs.Count;
        }
    }

    public override uint Size
    {
        get
        {
            // Only a box still at the default size of 16 grows with its runs, by 8 bytes each.
            if (base.Size == 16u && Runs != null && Runs.Count > 0)
            {
                return base.Size + (uint)(Runs.Count * 2 * 4);
            }
            return base.Size;
        }

        protected set
        {
            base.Size = value;
        }
    }

    /// <summary>
    /// The cache starts zeroed, and FindRun treats that the same as having no cache.
    /// </summary>
    private class RunCache
    {
        public ulong Offset;

        public int ChunkIndex;

        public uint FirstSample;

        public RunCache()
        {
        }
    }
}
