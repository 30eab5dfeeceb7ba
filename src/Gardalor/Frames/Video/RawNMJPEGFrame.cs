namespace Gardalor.Frames.Video
{
    /// <summary>
    /// An MJPEG frame of the NMJPEG kind (RawMJPEGFrame.IsNMjpegFrame), which the readers of stored and transferred
    /// frames re-wrap as this type so that its own decoder takes it.
    /// </summary>
    [System.Serializable, GardalorSerializable]
    public class RawNMJPEGFrame : RawMJPEGFrame
    {
        public RawNMJPEGFrame()
        {
        }
    }
}
