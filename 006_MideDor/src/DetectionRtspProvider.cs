using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using Gardalor;


class DetectionRtspProvider : RtspFrameProvider
{
    private Basic.Device.Alarm.Detection.OnvifDetectionHelper videoMotionDetector = null;

    public DetectionRtspProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Формирует подсекцию стрима камеры, которая представляет из себя URI определенного трека камеры - основного или дополнительного.
    /// </summary>
    /// <returns></returns>
    protected override string GetMediaPath()
    {
        string templStreamU = "/StdCh{0}";
        // Gives /StdCh1 for the main stream and /StdCh2 for every other stream type.
        return string.Format(templStreamU, base.SubParams.StreamType == Gardalor.StreamTypes.Main ? 1 : 2); // '1' - для основного ('MainStream'), '2' - для альтернативного ('SubStream').
    }

    /// <summary>
    /// Формирует порт доступа к видеопотоку камеры.
    /// </summary>
    /// <returns></returns>
    protected override int GetTcpPort()
    {
        return 554;
    }


    protected override void OnMetadataData(Basic.Data.ByteDataChunk dataChunk, bool isKeyFrame, double optimizedFrameRate)
    {
        if (dataChunk == null)
            return;

        // Data is passed on only while camera motion detection is turned on; otherwise frames are
        // dropped here.
        if (conParams.IsCamMDEnabled)
        {
            // The helper is created on the first frame that needs it and reused for all later
            // frames.
            if (videoMotionDetector == null)
            {
                videoMotionDetector = new Basic.Device.Alarm.Detection.OnvifDetectionHelper(conParams,
                    OnMotionDetected, OnNoMotionDetected);
                // Initialize runs once, right after creation and before any data reaches the
                // helper.
                videoMotionDetector.Initialize();
            }

            videoMotionDetector.ProcessDetectionData(dataChunk);
        }
        
    }
}
