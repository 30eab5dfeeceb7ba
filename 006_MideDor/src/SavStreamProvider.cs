/*
 * Supplies the RTSP media path and port for a camera stream. The path is chosen from the video
 * format, the stream type and whether sound is on.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

public class SavStreamProvider : RtspFrameProvider
{
    /// <summary>
    /// Every instance switches the base client to most-significant-bit-first order.
    /// </summary>
    public SavStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { client.BitOrder = GBitOrder.Msb; }
    

    protected override string GetMediaPath()
    {
        // For example, H264 on a non-main stream with sound off gives /img/h264video2.sav. MJPEG
        // uses one path pair whatever the stream type, and any format other than H264, MJPEG or
        // MPEG4 throws UnsupportedException.
        if (subParams.StreamFormat == VideoStreamFormats.H264)
        {
            if (subParams.StreamType == Gardalor.StreamTypes.Main)
            {
                if (conParams.IsSoundOn) { return "/img/h264media.sav"; }
                else { return "/img/h264video.sav"; }
            }
            else
            {
                if (conParams.IsSoundOn) { return "/img/h264media2.sav"; }
                else { return "/img/h264video2.sav"; }
            }
        }
        else if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
        {
            if (conParams.IsSoundOn) { return "/img/jpgmedia.sav"; }
            else { return "/img/jpgvideo.sav"; }
        }
        else if (subParams.StreamFormat == VideoStreamFormats.Mpeg4)
        {
            if (subParams.StreamType == Gardalor.StreamTypes.Main)
            {
                if (conParams.IsSoundOn) { return "/img/media.sav"; }
                else { return "/img/video.sav"; }
            }
            else
            {
                if (conParams.IsSoundOn) { return "/img/media2.sav"; }
                else { return "/img/video2.sav"; }
            }
        }
        
        else { throw new Basic.Exceptions.UnsupportedException("Неверный формат видео кодека"); }
    }

    protected override int GetTcpPort()
    {
        // Fixed at 554, the standard RTSP port, whatever the connection parameters hold.
        return 554;
    }
}
