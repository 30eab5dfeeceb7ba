namespace Gardalor.Frames.Video
{
    /// <summary>A video frame that is one whole JPEG picture.</summary>
    [System.Serializable, GardalorSerializable]
    public class RawMJPEGFrame : RawVideoFrame
    {
        public RawMJPEGFrame()
        {
        }

        public RawMJPEGFrame(IReferencedBytes undecodedRefData)
            : base(undecodedRefData)
        {
        }

        /// <summary>Set by the source that knows the picture is of the NMJPEG kind.</summary>
        public bool IsNMjpegFrame { get; set; }
    }
}
