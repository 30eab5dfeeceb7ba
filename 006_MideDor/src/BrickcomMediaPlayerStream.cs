/*
 * RTSP frame provider that sets a fixed user agent, points its server address at port 80 and
 * reports port 554 as its TCP port. Before opening the base stream it resolves the frame size for
 * the stream type. It also creates a detection helper wired to the motion callbacks. OpenStream
 * must run before ConfigureChannelHandlers, because the width and height it stores are copied into
 * the JPEG codec for MJPEG streams. Metadata chunks reach the helper only while camera motion
 * detection is enabled, and ClearSources frees the helper under the same flag.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System.Threading;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

public class BrickcomMediaPlayerStream : RtspFrameProvider
{
    private Tantos_DetectionHelper _tSiC211FDetectionHelper;
    private StreamChannelResolver _channelResolver;
    private int _height;
    private int _width;

    public BrickcomMediaPlayerStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        StreamOptions4.SetUserAgent("BRICKCOM_MEDIA_PLAYER (LIVE555 Streaming Media v2007.08.03)");
    }

    protected override bool OpenStream(CancellationToken token)
    {
        SetServerAndPort(80);

        _channelResolver = new StreamChannelResolver(conParams);

        // If resolution fails, OpenStream returns false before the helper exists and before the
        // base stream opens. The resolver also fills the inherited auxiliaryText field.
        if (!_channelResolver.TryGetChannelResolution(subParams.StreamType, out auxiliaryText, out _width, out _height))
            return false;

        // The helper is always created, but Initialize runs only when camera motion detection is
        // enabled.
        _tSiC211FDetectionHelper = new Tantos_DetectionHelper(conParams, OnMotionDetected, OnNoMotionDetected);
        if (conParams.IsCamMDEnabled)
            _tSiC211FDetectionHelper.Initialize();

        return base.OpenStream(token);
    }

    protected override int GetTcpPort()
    {
        return 554;
    }

    protected override void ClearSources()
    {
        // The null check covers ClearSources running after OpenStream returned false at the
        // resolution step, when no helper was created.
        if (conParams.IsCamMDEnabled && _tSiC211FDetectionHelper != null)
        {
            _tSiC211FDetectionHelper.FreeResources();
            _tSiC211FDetectionHelper = null;
        }

        base.ClearSources();
    }

    protected override void OnMetadataData(Basic.Data.ByteDataChunk notSplitedDetectionData, bool areSerializedDetectionDataFromMainStream, double lag)
    {
        if (notSplitedDetectionData == null)
            return;

        if (conParams.IsCamMDEnabled)
        {
            _tSiC211FDetectionHelper.ProcessDetectionData(notSplitedDetectionData);
        }
    }

    protected override void ConfigureChannelHandlers(System.Collections.Generic.IEnumerable<RtpChannelDescription> token, SdpTrackParser sdp)
    {
        if (subParams.StreamFormat == VideoStreamFormats.MJpeg)
        {
            // The resolved width and height are set on the codec before the base class configures
            // the channels, so the base setup sees them.
            JpegVideoCodec buffer = sdp.SetupState as JpegVideoCodec;
            buffer.Width = _width;
            buffer.Height = _height;
        }
        base.ConfigureChannelHandlers(token, sdp);
    }
}
