/// <summary>
/// Holds one channel's index together with its connection parameters, its live sub-stream
/// parameters and its optional archive sub-stream parameters. All four are assigned once in the
/// public constructor and can only be read from outside, because every setter is private.
/// </summary>
public class ChannelInfo
{
    private int _index;
    public int Index
    {
        get { return this._index; }
        private set { this._index = value; }
    }

    public Gardalor.RealTimeFrameProviding.ConnectionParameters ConnectionParameters
    {
        get;
        private set;
    }

    public Gardalor.RealTimeFrameProviding.SubStreamParameters SubStreamParameters
    {
        get;
        private set;
    }

    public Gardalor.RealTimeFrameProviding.ArchiveSubStreamParameters ArchiveSubStreamParameters
    {
        get;
        private set;
    }

    public ChannelInfo(
      int index,
      Gardalor.RealTimeFrameProviding.ConnectionParameters connectionParameters,
      Gardalor.RealTimeFrameProviding.SubStreamParameters subStreamParameters,
      Gardalor.RealTimeFrameProviding.ArchiveSubStreamParameters archiveSubStreamParameters = null)
    {
        this.Index = index;
        this.ConnectionParameters = connectionParameters;
        this.SubStreamParameters = subStreamParameters;
        this.ArchiveSubStreamParameters = archiveSubStreamParameters;
    }

    /// <summary>
    /// Sets only the index and leaves all three parameter properties null. Derived types cannot
    /// fill them later, because their setters are private to this class.
    /// </summary>
    protected ChannelInfo(int index)
    {
        this.Index = index;
    }
}
