using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.MicroDigital.Video;

/// <summary>
/// Чтение видео в формате H264
/// </summary>
public class H264FrameSource : MicroDigitalSourceBase
{
    // *** Конструктор ***

    /// <summary>
    /// 
    /// </summary>
    /// <param name="conParams"></param>
    /// <param name="subParams"></param>
    public H264FrameSource(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        videoType = JesType.H264;
        frameHandler = DataProccesingH264;
    }
    

    private void DataProccesingH264(byte[] data, int offset, int length)
    {
        videoSource.Submit(data, offset, length, true, videoCodec);
    }

}
