using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Decodes a channel's sound frames into PCM fragments (SoundConverter implements it), as they are or brought to an
/// output sound format.
/// </summary>
public interface ISoundConverter
{
    IReferencedBytes GetSoundFragment(FrameRef soundFrameRef);

    IReferencedBytes ConvertSoundFragment(FrameRef soundFrameRef, FrameEncodingFormats soundFormat);
}
