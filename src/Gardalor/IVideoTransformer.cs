namespace Gardalor
{
    /// <summary>
    /// What a viewer passes each decoded frame through before showing it (PluginVisualiser.VideoTransformer): the
    /// fisheye dewarping, the auto zoom.
    /// </summary>
    public interface IVideoTransformer
    {
        /// <summary>Off: the frames are shown as they come.</summary>
        bool IsEnabled { get; }

        /// <summary>Writes the transformed picture of the original into transformImage.</summary>
        VideoTransformerResult TransformFrame(IReferencedImage originalImage, IReferencedImage transformImage);
    }

    /// <summary>Whether a frame was transformed (else the viewer shows the original).</summary>
    public class VideoTransformerResult
    {
        public VideoTransformerResult(bool isTransformed)
        {
            IsTransformed = isTransformed;
        }

        public bool IsTransformed { get; private set; }
    }
}
