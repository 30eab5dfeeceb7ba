/*
 * Holds the stream type and paths. AudioPath defaults to "23", two byte values concatenated as
 * text.
 */
using MideDor.DevCon.Melradex.Cameras.Melradex.Models.Melradex_IPMCam.Video;

public class StreamOptions
{
    public B2StreamType StreamType;
    public string VideoPath;
    public string AudioPath;

    public StreamOptions()
    {
        AudioPath = ((byte)(2)).ToString() + ((byte)(3)).ToString();
    }
}
