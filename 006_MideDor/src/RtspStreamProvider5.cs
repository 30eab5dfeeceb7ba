using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Это пример того как может выглядеть RTSP класс если у вас достаточно только
/// пути картинки.
/// </summary>
public class RtspStreamProvider5 : RtspStreamBase2
{
    public RtspStreamProvider5(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Turns off this option for this stream before any stream is opened.
        StreamOptions4.SetEnabled(false);
    }

    /// <summary>
    /// Any stream other than the primary one, including unknown types, gets id 1.
    /// </summary>
    protected override string GetStreamPath()
    {
        if (subParams.StreamType != StreamTypes.primaryStream)
        {
            return "/id=1";
        }
        else
        {
            return "/id=0";
        }
    }

    /// <summary>
    /// The RTSP port is fixed; this class does not probe it.
    /// </summary>
    protected override int GetRtspPort() => 554; 
}
