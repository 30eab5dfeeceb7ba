/*
 * Turns camera thermal messages into CameraBuiltInThermalAlarmEvent instances raised through
 * ThermalAlarmRaised; these are either JSON face captures or XML temperature-measurement alarms.
 * ProcessMessage picks a parser from the content type. Each parser reads a temperature, maps the
 * reported rectangle through the shared _transformer and invokes the event. XML rule serializers
 * are cached statically per event type and shared by all instances.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using System.Xml.Serialization;
using Basic.Device.Analysts.Events;
using Newtonsoft.Json;
using MideDor.DevCon.VeldeDor.Models.DS_2XXXXXX.Alarms.Thermal.Json;

internal class ThermalMessageReceiver
{
    private const double RoundingDigitsNumber = 1000d;

    /// <summary>
    /// Keyed by event type because each serializer carries its own root element name. GetOrAdd
    /// reuses one serializer per key instead of building a new one for every message.
    /// </summary>
    private static readonly ConcurrentDictionary<string, XmlSerializer> _ruleSerializers = new ConcurrentDictionary<string, XmlSerializer>();

    public event Action<CameraBuiltInThermalAlarmEvent> ThermalAlarmRaised;

    /// <summary>
    /// A contentType that contains both "json" and "xml" is treated as JSON, and one that contains
    /// neither raises nothing. Any exception is logged here and not rethrown, including one from a
    /// null contentType or malformed data.
    /// </summary>
    public void ProcessMessage(string data, string contentType)
    {
        try
        {
            if (contentType.Contains("json"))
            {
                ParseJson(data);
            }
            else if (contentType.Contains("xml"))
            {
                ParseXML(data);
            }
        }
        catch(Exception ex)
        {
            Logger.LogError2(ex, "Failed to parse thermal message");
        }
    }

    private readonly RangeMapper2 _transformer = new RangeMapper2(RoundingDigitsNumber, 0d, 1d, 0d);

    private void ParseJson(string data)
    {
        Logger.Log(data);
        var ajson = JsonConvert.DeserializeObject<EventMessage>(data);
        if (ajson?.EventType == "faceCapture")
        {
            foreach (var o in ajson.FaceCaptures)
            {
                foreach (var f in o.Faces)
                {
                    // Faces below the alarm threshold are skipped and equal values raise an event.
                    // For example, 37.5 against an alarm of 37.5 fires, but 37.4 does not.
                    if (f.CurrTemperature < f.AlarmTemperature)
                        continue;
                    
                    var x = _transformer.ToTarget(f.FaceRect.X);
                    var y = _transformer.ToTarget(f.FaceRect.Y);
                    var width =  _transformer.ToTarget(f.FaceRect.Width);
                    var height =  _transformer.ToTarget(f.FaceRect.Height);
                        
                    var globRect = new Rect(x, y, width, height);
                    var ev = new CameraBuiltInThermalAlarmEvent(f.CurrTemperature, globRect);
                    ThermalAlarmRaised?.Invoke(ev);
                }
            }
        }
    }
    
    private void ParseXML(string data)
    {
        XDocument xdoc = XDocument.Parse(data);
        var elements = xdoc.Descendants().ToList();
        var eventType = elements.FirstOrDefault(x => x.Name.LocalName == "eventType")?.Value;
        // Every XML message except videoloss is logged, including those dropped by the next check.
        if (eventType != "videoloss")
        {
            Logger.Log(data);
        }
        if (eventType != "TMA" && eventType != "TMPA")
        {
            return;
        }

        // Matches by local name regardless of namespace and deserializes the first TMPA or TMA
        // descendant in document order.
        var temperatureMeasurementAlarm = elements.FirstOrDefault(x =>
            x.Name.LocalName == "TMPA" || x.Name.LocalName == "TMA");

        if (temperatureMeasurementAlarm == null)
            return;

        XmlRootAttribute root = new XmlRootAttribute(eventType) { Namespace = "http://www.veldedor.com/ver20/XMLSchema" };
        var ruleSerializer = _ruleSerializers.GetOrAdd(eventType, _ => new XmlSerializer(typeof(ThermalRuleInfo), root));
        var alarmReader = temperatureMeasurementAlarm.CreateReader();
        ThermalRuleInfo alarm = (ThermalRuleInfo)ruleSerializer.Deserialize(alarmReader);

        // Without a RegionCoordinatesList, the already parsed alarm is dropped and no event is
        // raised.
        var regionsCoordinates = elements.FirstOrDefault(x => x.Name.LocalName == "RegionCoordinatesList");
        if (regionsCoordinates == null)
            return;
        var regionsSerializer = new XmlSerializer(typeof(RegionCoordinatesList3));
        var regionsReader = regionsCoordinates.CreateReader();
        RegionCoordinatesList3 coordinatesList = (RegionCoordinatesList3)regionsSerializer.Deserialize(regionsReader);

        // Points 0 and 2 are treated as opposite corners. With (0.2, 0.3) and (0.5, 0.7), the raw
        // width is 0.3 and the raw height is 0.4 before mapping.
        var minX = _transformer.ToTarget(coordinatesList.Coordinates[0].PositionX);
        var minY = _transformer.ToTarget(coordinatesList.Coordinates[0].PositionY);
        var width = _transformer.ToTarget(coordinatesList.Coordinates[2].PositionX - coordinatesList.Coordinates[0].PositionX);
        var height = _transformer.ToTarget(coordinatesList.Coordinates[2].PositionY - coordinatesList.Coordinates[0].PositionY);

        var globRect = new Rect(minX, minY, width, height);

        var ev = new CameraBuiltInThermalAlarmEvent(alarm.CurrTemperature, globRect);
        ThermalAlarmRaised?.Invoke(ev);
    }
}
