/*
 * Turns app data replies into plate recognition events, keeping only events newer than a time mark
 * that starts at construction and rises as events are kept. The mark lives in the parser, so
 * repeated polls through one parser yield each event once. A text check skips deserialization when
 * the reply has no event element. Colour and vehicle type ids become localized text, and fixed
 * values fill the fields the reply lacks.
 */
using System;
using System.Linq;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Hanwha.Models.WiseNet.Analysts.PlateRecognition;

public class PlateEventParser
{
    private DateTime _lastEventTime;

    public virtual DateTime LastEventTime
    {
        get => _lastEventTime;
        private set => _lastEventTime = value;
    }

    public PlateEventParser()
    {
        // Starting the mark at creation time drops any event stamped before the parser existed.
        LastEventTime = DateTime.UtcNow;
    }

    public System.Collections.Generic.List<Basic.Device.Analysts.PlateRecognition.CameraBuiltInPlateRecognitionEvent> ParseEvents(string response)
    {
        var events = new System.Collections.Generic.List<Basic.Device.Analysts.PlateRecognition.CameraBuiltInPlateRecognitionEvent>();
        if (!response.Contains("<event>"))
        {
            return events;
        }

        var plateEvents = PlateEventDeserializer.DeserializeEvents(response);
        // The loop runs from the last element and compares each event with the mark held before the
        // loop, then raises the mark to the newest kept event.
        var previousEventTime = LastEventTime;
        for (int i = plateEvents.Length - 1; i >= 0; i--)
        {
            var plateEvent = plateEvents[i];
            var eventTime = UnixTimeConverter.FromUnixSeconds(plateEvent.Timestamp, DateTimeKind.Utc);
            // With a mark of 100 s and events at 99, 101, 103 in array order, the pass reads 103
            // then 101, keeps both, skips 99, and the mark ends at 103.
            if (eventTime <= previousEventTime)
            {
                continue;
            }

            // Keeps the mark at the largest kept time even when the array is not in time order.
            if (eventTime > LastEventTime)
            {
                LastEventTime = eventTime;
            }

            string plateNumber = plateEvent.PlateNumber;
            string plateTemplate = "unknown";
            byte[] image = new byte[0];
            string country = plateEvent.Country;
            int recognitionFlag = 1;
            int colorId = plateEvent.ColorId;
            // A negative colour id gives empty text; zero and above are cast to the colour enum
            // and looked up.
            string color = colorId < 0 ? string.Empty : EnumDescriptionProvider.GetLocalizedDescription((LocalizableNameEnums.ColorLocalizableNames)colorId);
            int vehicleTypeId = plateEvent.VehicleTypeId;
            // Vehicle type 0 or below gives empty text, unlike colour, where 0 is looked up.
            string vehicleType = vehicleTypeId > 0 ? EnumDescriptionProvider.GetLocalizedDescription((LocalizableNameEnums.VehicleTypeLocalizableNames)vehicleTypeId) : string.Empty;

            var plateRecognitionEvent = new Basic.Device.Analysts.PlateRecognition.CameraBuiltInPlateRecognitionEvent(plateNumber, plateTemplate, image, country, recognitionFlag, eventTime, 0, "", 0, color, vehicleType);
            // Kept events are added newest first because the loop walks the array backwards.
            events.Add(plateRecognitionEvent);
        }

        return events;
    }
}
