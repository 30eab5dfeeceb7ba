/*
 * Recognises the channel-0 license plate detection line, with the detect group capturing the
 * non-whitespace text after the equals sign, and supplies a plate detection event.
 */
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.ObjectDetection.Events;

internal class LicensePlateDetectionMatcher : AnalystEventDetector
{
    private static readonly Regex RawExpression = new Regex("Channel.0.ObjectDetection.LicensePlate=(?<detect>\\S*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);


    public override Regex GetDetectionPattern()
    {
        return RawExpression;
    }

    public override RawEvent GetCameraBuiltInAnalystEvent()
    {
        return new CameraBuiltInPlateDetectionEvent();
    }
}
