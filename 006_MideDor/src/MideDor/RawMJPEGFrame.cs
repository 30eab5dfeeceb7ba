namespace Gardalor.Frames.Video
{
    /// <summary>A video frame that is one whole JPEG picture.</summary>
    public class RawMJPEGFrame : RawVideoFrame
    {
        public RawMJPEGFrame()
        {
        }

        public RawMJPEGFrame(IReferencedBytes undecodedRefData)
            : base(undecodedRefData)
        {
        }
    }
}
