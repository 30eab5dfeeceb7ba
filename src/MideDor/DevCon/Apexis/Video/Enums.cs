/*
 * Byte-sized payload kind per packet and the media a stream carries; zero means none in both.
 */
namespace MideDor.DevCon.Apexis.Video
{
    public enum ApPayloadType : byte
    {
        None = 0,
        Video = 1,
        Audio = 2
    }

    public enum ApStreamType
    {
        None = 0,
        VideoOnly = 1,
        VideoAndAudio = 2,
        AudioOnly = 3
    }
}
