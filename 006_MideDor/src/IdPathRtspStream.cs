/*
 * Builds an RTSP URL suffix whose path picks the camera's stream by index, with 554 as the default
 * port.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.StreamDissectors.Dissectors;

public class IdPathRtspStream : CameraStreamBase
{
    public IdPathRtspStream(ConnectionParameters conParams,
                            SubStreamParameters subParams) : base(conParams, subParams)
    {
        // Runs on every construction and turns off one-trip sending through the static
        // DynacolorStreamConfig call.
        DynacolorStreamConfig.SetOneTripSendEnabled(false);
    }

    protected override bool BuildUrlSuffix()
    {
        base.SetDefaultRtspPort(554);

        if (subParams.StreamType == StreamTypes.Primary)
        {
            SourcePath = "/id=0";
        }
        else if (subParams.StreamType == StreamTypes.Secondary)
        {
            SourcePath = "/id=1";
        }

        // SourcePath is set before this call; any other stream type leaves SourcePath as it was.
        return base.BuildUrlSuffix();
    }
}
