/*
 * Recognises the camera's bus detection line with a pattern whose detect group captures the
 * non-whitespace text after the equals sign, and supplies a vehicle detection event typed as bus.
 */
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.ObjectDetection;
using Basic.Device.Analysts.ObjectDetection.Events;

internal class BusDetectionMatcher : AnalystEventDetector
{
    private static readonly Regex RawExpression = new Regex("Channel.0.ObjectDetectionDetail.Vehicle.Types.Bus=(?<detect>\\S*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);


    public override Regex GetDetectionPattern()
    {
        return RawExpression;
    }

    public override RawEvent GetCameraBuiltInAnalystEvent()
    {
        return new CameraBuiltInVehicleDetectionEvent(ObjectDetectionVehicleType.Bus);
    }
}
