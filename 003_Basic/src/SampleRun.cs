/// <summary>
/// Pairs a sample count with a per-sample delta; SampleToChunkBox keeps a list of these, and
/// FindRun multiplies the two to get the span of a run, so 3 samples of delta 10 span 30.
/// </summary>
public class SampleRun
{
    private uint _sampleCount;

    private uint _sampleDelta;

    public SampleRun(uint sampleCount, uint sampleDelta)
    {
        SampleCount = sampleCount;
        SampleDelta = sampleDelta;
    }

    public uint SampleCount
    {
        get
        {
            return (uint)_sampleCount;
        }

        set
        {
            _sampleCount = value;
        }
    }

    public uint SampleDelta
    {
        get
        {
            return (uint)_sampleDelta;
        }

        set
        {
            _sampleDelta = value;
        }
    }
}
