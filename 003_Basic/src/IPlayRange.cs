/// <summary>A stretch of a recording to play, as the value of an RTSP PLAY request's Range header.</summary>
public interface IPlayRange
{
    string FormatRange();
}
