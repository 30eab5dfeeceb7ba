namespace MideDor.DevCon.EverFocus.Models.EvFocusEan.Video
{
    /// <summary>
    /// What an EverFocus cgiStream session hands on (CgiStreamClient.StartReceiving): the video packets, the sound
    /// packets, both, or the motion packets, each picked by its channel byte.
    /// </summary>
    public enum EanStreamType
    {
        VideoAndAudio,
        VideoOnly,
        AudioOnly,
        MotionDetection
    }
}
