internal static class MimeTypes
{
    public const string JsonMediaType = "application/json";
    public const string XmlMediaType = "application/xml";

    /// <summary>
    /// The video frames an archive playback lets the archive read ahead (IPlaybackSession.Play's maxBufferedVideoFrames):
    /// a second of video at 25 frames a second.
    /// </summary>
    public const int Default = 25;
}

namespace Gardalor.ClientServer.HttpApi
{
    /// <summary>
    /// Values are implicit from 0; reordering members changes their numbers.
    /// </summary>
    public enum HttpEventDataType
    {
        Primitive,

        DateTime,

        VarChar,

        Blob,

        String,

        Guid,

        EnumCollection,

        TimeStamp,

        Unknow
    }
}
