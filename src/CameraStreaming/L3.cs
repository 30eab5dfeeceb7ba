/*
 * Maps camera XML data to types, maps vehicle-type keys to localization key strings, and routes
 * alert stream messages. LineCrossingConnection reads its two feature flags once at construction.
 * It then decodes each stream segment as UTF-8 text and passes it to base motion processing, the
 * thermal alarm hub and the line-crossing parser, each under its own switch, so one message may
 * reach all three. The hub is subscribed when the stream opens and unsubscribed when sources are
 * cleared.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.LineCrossing;

namespace CameraStreaming
{
    [XmlRoot(ElementName = "Time")]
    public class TimeSettings
    {
        [XmlElement(ElementName = "timeMode")]
        public String TimeMode;
        [XmlElement(ElementName = "localTime")]
        public String LocalTime;
        [XmlElement(ElementName = "timeZone")]
        public String TimeZone;
    }

    [XmlRoot(ElementName = "Configuration")]
    public class ViewerConfiguration
    {
        [XmlElement(ElementName = "needAuth")]
        public Boolean NeedAuth;

        [XmlElement(ElementName = "dir")]
        public String Directory;

        [XmlElement(ElementName = "picTime")]
        public String PicTime;

        [XmlElement(ElementName = "picDisplay")]
        public Boolean PicDisplay;

        [XmlElement(ElementName = "countryDisplay")]
        public Boolean CountryDisplay;

        /// <summary>
        /// Collects any child elements of Configuration that the named fields above don't map, so
        /// they are kept after deserialization instead of being dropped.
        /// </summary>
        [XmlAnyElement]
        public XmlElement[] ExtraElements;
    }

    internal static class VehicleTypeNames
    {
        /// <summary>
        /// Several device keys share one result: largeBus and mediumBus both give the Bus key, and
        /// vehicle, smallCar and miniCar all give the Vehicle key. Lookups use the default
        /// case-sensitive comparer, so "suvmpv" does not match "SUVMPV".
        /// </summary>
        private static readonly Dictionary<string, string> vehicleTypeKeys = new Dictionary<string, string>
        {
            { "largeBus", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Bus" },
            { "truck", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Truck" },
            { "vehicle", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Vehicle" },
            { "van", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Van" },
            { "buggy", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Buggy" },
            { "pedestrian", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Pedestrian" },
            { "twoWheelVehicle", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.TwoWheelVehicle" },
            { "threeWheelVehicle", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.ThreeWheelVehicle" },
            { "SUVMPV", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.OffBroadway" },
            { "mediumBus", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Bus" },
            { "motorVehicle", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.MotorVehicle" },
            { "nonmotorVehicle", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.NonmotorVehicle" },
            { "smallCar", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Vehicle" },
            { "miniCar", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.Vehicle" },
            { "pickupTruck", "Plugins.Cameras.Analysts.PlateRecognitionFields.VehicleType.PickupTruck" }
        };

        /// <summary>
        /// Returns an empty string, not null, for an unknown key; a null argument makes TryGetValue
        /// throw ArgumentNullException.
        /// </summary>
        public static string LookupVehicleType(string vehicleType)
        {
            string localized;
            return !vehicleTypeKeys.TryGetValue(vehicleType, out localized) ? string.Empty : localized;
        }
    }

    internal class LineCrossingConnection : LineCrossingBaseConnection
    {
        private readonly bool thermalAlarmEnabled;
        private readonly bool lineCrossingEnabled;
        private readonly ThermalAlarmHub thermalAlarmHub = new ThermalAlarmHub();

        public LineCrossingConnection(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters)
            : base(connectionParameters, subStreamParameters)
        {
            // urlBuilder must be set here because GetAlertStreamUrl and CreateStreamClient both
            // build on its base URL.
            urlBuilder = new AlertUrlBuilder(connectionParameters, null);
            thermalAlarmEnabled = StreamHelpers.ConnectionInfoProvider.IsFeatureEnabled(GetParameters(), StreamHelpers.AnalyticsFeature.ThermalAlarm);
            lineCrossingEnabled = StreamHelpers.ConnectionInfoProvider.IsFeatureEnabled(GetParameters(), StreamHelpers.AnalyticsFeature.LineCrossing);
        }

        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            // The hub is subscribed before the base opens the stream, so it can already raise
            // events through this connection when messages start to arrive.
            thermalAlarmHub.Subscribe(RaiseEvent);
            return base.OpenStream(cancellationToken);
        }

        protected override void ClearSources()
        {
            // Undoes the subscription made in OpenStream before the base clears its sources.
            thermalAlarmHub.Unsubscribe(RaiseEvent);
            base.ClearSources();
        }

        protected override StreamClient CreateStreamClient(string url)
        {
            return new AlertStreamClient(GetParameters(), OnMotionRegions, OnMotionStopped, url, urlBuilder.GetBaseUrl());
        }

        protected override string GetAlertStreamUrl()
        {
            return urlBuilder.GetBaseUrl() + "/Event/notification/alertStream";
        }

        protected override void ProcessMessage(Basic.Data.ByteDataChunk segment, string contentType, Dictionary<string, string> headers)
        {
            // Base motion handling runs only when camera motion detection is on; the decoding
            // below runs either way.
            if (GetParameters().IsCamMDEnabled)
            { base.ProcessMessage(segment, contentType, headers); }

            // Decodes only the segment's own slice of the buffer, from BeginOffset for Length
            // bytes.
            string message = Encoding.UTF8.GetString(segment.Buffer, segment.BeginOffset, segment.Length);

            if (thermalAlarmEnabled)
            { thermalAlarmHub.HandleMessage(message, contentType); }

            if (lineCrossingEnabled)
            {
                ProcessLineCrossing(message);
            }
        }

        private void ProcessLineCrossing(string message)
        {
            // Messages that fail this text check return before any JSON parsing.
            if (!StreamHelpers.IntParser.Contains(message, "linedetection alarm"))
            { return; }

            try
            {
                var x = JsonEventParser.Parse(message);
                // The first two region coordinates are the line's endpoints, and any further
                // points are ignored. The coordinates and the id arrive as strings, so a missing
                // point or a non-numeric value throws and lands in the catch below.
                var regionCoordinate = x.DetectionList.Detection.RegionCoordinatesList.RegionCoordinates;
                int x1 = Int32.Parse(regionCoordinate[0].X);
                int y1 = Int32.Parse(regionCoordinate[0].Y);
                int x2 = Int32.Parse(regionCoordinate[1].X);
                int y2 = Int32.Parse(regionCoordinate[1].Y);
                int id = Int32.Parse(x.DetectionList.Detection.Id);
                // This is an exact, case-sensitive comparison: any other state, including null,
                // yields an inactive event.
                bool active = x.EventState == "active";
                CameraLineCrossingDetectionEvent evnt = new CameraLineCrossingDetectionEvent(x1, y1, x2, y2, id, active, 1000, 1000);

                base.RaiseEvent(evnt);
            }
            catch (Exception ex)
            {
                // Parse failures are logged with the raw message and swallowed, so the exception
                // never leaves ProcessMessage.
                StreamHelpers.Logger.Error(ex, $"Line crossing detection data parsing error, massage: {message}");
            }
        }
    }
}
