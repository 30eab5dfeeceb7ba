namespace MideDor.DevCon.EverFocus.Models.EvFocusEpn.Video
{
    /// <summary>
    /// What an EverFocus EPN cgiStream session (EpnStreamSession.StartReceiving) hands on: the video packets, the
    /// sound packets or both, each picked by its channel byte.
    /// </summary>
    public enum EpnStreamType
    {
        VideoAndAudio,
        VideoOnly,
        AudioOnly
    }
}
