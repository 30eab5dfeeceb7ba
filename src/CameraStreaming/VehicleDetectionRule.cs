/*
 * Matches the camera's bicycle detection line,
 * Channel.0.ObjectDetectionDetail.Vehicle.Types.Bicycle=value, and supplies a vehicle detection
 * event of the bicycle type.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.ObjectDetection;
using Basic.Device.Analysts.ObjectDetection.Events;
using System.Text.RegularExpressions;
using Basic.Device.Analysts.QueueMonitoring;

namespace CameraStreaming
{
    internal class VehicleDetectionRule : AnalystEventDetector
    {
        /// <summary>
        /// The dots are unescaped and match any character; the detect group takes the
        /// non-whitespace text after the equals sign.
        /// </summary>
        private static readonly Regex bicyclePattern = new Regex("Channel.0.ObjectDetectionDetail.Vehicle.Types.Bicycle=(?<detect>\\S*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        public override Regex GetDetectionPattern()
        {
            return bicyclePattern;
        }

        public override RawEvent GetCameraBuiltInAnalystEvent()
        {
            return new CameraBuiltInVehicleDetectionEvent(ObjectDetectionVehicleType.Bicycle);
        }
    }
}
