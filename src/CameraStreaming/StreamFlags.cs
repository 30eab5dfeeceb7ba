/*
 * Three flags record whether video, audio and metadata are present; Reset clears all three.
 */
namespace CameraStreaming
{
    public struct StreamFlags
    {
        public bool HasVideo;
        public bool HasAudio;
        public bool HasMetadata;

        public void Reset()
        {
            HasVideo = false;
            HasAudio = false;
            HasMetadata = false;
        }
    }
}
