/*
 * RTSP frame provider that always uses TCP port 554, tries TCP before HTTP, and chooses the media
 * path from the sub-stream format and type. When the connection parameters enable camera motion
 * detection, OpenStream creates and initializes a MotionDetectionHelper7 with the motion and
 * no-motion callbacks before it opens the base stream. OnMetadataData then passes each metadata
 * chunk to that helper as ASCII text.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System;
using System.ServiceModel;
using System.ServiceModel.Discovery;

/// <summary>
/// Камера Dynacolor
/// </summary>
internal class DynacolorMotionDetectionStream : RtspFrameProvider
{
    private CameraStreaming.MotionDetectionHelper7 _detectionHelper;

    public DynacolorMotionDetectionStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        StreamOptions4.ConnectionOrder = Basic.Protocols.RtspRtp.Rtsp.RtspProtocolConnectionOrder.FirstTCPThenHTTP;
    }

    protected override int GetTcpPort()
    {
        return 554;
    }

    /// <summary>
    /// H264 main gives /h264 and H264 extra gives /h264_2. MJPEG gives /jpeg whatever the stream
    /// type. Any other format, or any other H264 type, gives an empty path.
    /// </summary>
    protected override String GetMediaPath()
    {
        String formatSuffix = string.Empty;
        if (SubParams.StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
        {
            if (SubParams.StreamType == Gardalor.StreamTypes.Main)
                formatSuffix = "/h264";

            if (SubParams.StreamType == Gardalor.StreamTypes.Extra)
                formatSuffix = "/h264_2";
        }
        else if (SubParams.StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
        {
            formatSuffix = "/jpeg";
        }
        return formatSuffix;
    }

    protected override Boolean OpenStream(System.Threading.CancellationToken placeHolder)
    {
        if (conParams.IsCamMDEnabled)
        {
            // Created before base.OpenStream, so the helper already exists once metadata starts to
            // arrive.
            _detectionHelper = new CameraStreaming.MotionDetectionHelper7(conParams, OnMotionDetected, OnNoMotionDetected);
            _detectionHelper.Initialize();
        }
        return base.OpenStream(placeHolder);
    }

    protected override void OnMetadataData(Basic.Data.ByteDataChunk dataChunk, Boolean protocolPacketEnded, Double protocolPacketVideoTime)
    {
        if (dataChunk == null) return;

        // The helper is only created when detection is enabled, so without this check an unset
        // helper would be used.
        if (!conParams.IsCamMDEnabled)
            return;
        
        // Only the chunk's range, from BeginOffset for Length bytes, is decoded.
        String strMDData = System.Text.Encoding.ASCII.GetString(dataChunk.Buffer, dataChunk.BeginOffset, dataChunk.Length);
        _detectionHelper.ProcessDetectionData(strMDData);
    }
}
