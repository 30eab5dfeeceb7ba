namespace MideDor.DevCon.Sanyo.Basic.RTP.Core
{
    /// <summary>
    /// What the SDP of a DESCRIBE reply offers besides video: an audio track, and whether its codec is one the
    /// server can decode. The reply parser clears both before it reads the media sections.
    /// </summary>
    public class StreamAvailability
    {
        public bool AudioReady;
        public bool AudioDecoderReady;

        public void Reset()
        {
            AudioReady = false;
            AudioDecoderReady = false;
        }
    }
}
