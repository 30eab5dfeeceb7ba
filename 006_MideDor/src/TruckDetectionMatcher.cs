/*
 * Recognises the camera's truck detection line with a pattern whose detect group captures the
 * non-whitespace text after the equals sign, and supplies a vehicle detection event typed as
 * truck.
 */
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.ObjectDetection;
using Basic.Device.Analysts.ObjectDetection.Events;

internal class TruckDetectionMatcher : AnalystEventDetector
{
    private static readonly Regex RawExpression = new Regex("Channel.0.ObjectDetectionDetail.Vehicle.Types.Truck=(?<detect>\\S*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);


    public override Regex GetDetectionPattern()
    {
        return RawExpression;
    }

    public override RawEvent GetCameraBuiltInAnalystEvent()
    {
        return new CameraBuiltInVehicleDetectionEvent(ObjectDetectionVehicleType.Truck);
    }
}
