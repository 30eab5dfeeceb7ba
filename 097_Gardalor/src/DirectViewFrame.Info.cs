using System;
using Gardalor;

/// <summary>
/// The frame-info and decoded-frame members of the direct-view frame, in the property form the decoding system
/// reads them, over the shared decoded frame as its other members are.
/// </summary>
internal partial class DirectViewFrame
{
    public int Width => _vFrame.Width;
    public int Height => _vFrame.Height;
    public McPixelFormats Format => _vFrame.Format;
    public DateTime TimeStamp => _vFrame.TimeStamp;
    public bool IsKeyFrame => FrameFormatHelper.IsKey(_vFrame.EncodingFormat);
    public bool HasDependencies => FrameFormatHelper.HasDependencies(_vFrame.EncodingFormat);
    public int DependenciesCount => _vFrame.DependenciesCount;
    public int Sequence => (int)_vFrame.id.NumInSeq;
    public VideoRequiredTypes RequiredTypes => _vFrame.OutputRequirement;
    public VideoRequiredTypes OptionalTypes => _vFrame.InputRequirement;
}
