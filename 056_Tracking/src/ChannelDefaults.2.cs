/*
 * Builds the default tracker parameters. It fills one LibChannelParam with fixed minimum and
 * maximum size limits, speed limits, zero debug and flag values, image width and height of -1 and
 * the local tracker type, then wraps it in a LibChannelParamWrapper for the caller.
 */
using Gardalor;
using Gardalor.Analysis.TrackerNS;

public class ChannelDefaults
{
    public const int DefaultGroupLimit = 10;
    public const int DefaultBlobLimit = 5;

    /// <summary>
    /// Returns default settings for tracker algorithm.
    /// </summary>
    public static LibChannelParamWrapper GetDefaultSettings()
    {
        LibChannelParamWrapper retParams = new LibChannelParamWrapper();

        LibChannelParam param = new LibChannelParam();
        param.minHeight = 4500;
        param.minWidth = 4500;

        param.maxHeight = 13500;
        param.maxWidth = 13500;

        param.maxSpeedX = 60000;
        param.maxSpeedY = 60000;

        param.needDebugPaint = 0;
        param.flags = 0;

        param.imageWidth = -1;
        param.imageHeight = -1;

        param.trackerType = (int)TrackerType.Local;

        retParams.param = param;
        return retParams;
    }
}
