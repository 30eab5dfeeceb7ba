/// <summary>
/// Declares an analyzer that takes channel settings and maps an image and motion map to flow
/// totals.
/// </summary>
internal interface IMotionAnalyzer
{
    OpticalFlowResult Analyze(Gardalor.ImageData image, Gardalor.Analysis.MotionMap motionMap);

    void SetSettings(Gardalor.Analysis.TrackerNS.ChannelSettings channelSettings);
}

public struct OpticalFlowResult
{
    public long FlowX;
    public long FlowY;
    public System.Windows.Size FrameSize;
}
