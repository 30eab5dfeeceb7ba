/*
 * Talks over HTTP to a plate-recognition application on the camera and reads its XML.
 * PlateSearchClient sends a search query under /local/fflprapp/, takes the image path out of the
 * reply with PlateEventParser3.ExtractPlateImagePath, and fetches image bytes by appending a path
 * to that same folder. PlateEventParser3 also turns a metadata event string into a
 * CameraBuiltInPlateRecognitionEvent. It accepts only topics containing ALPV.AllPlates and reads
 * plate text, direction, country and frame time from the event's Data items. The classes in the
 * region map a WS-Notification message down to its SimpleItem name/value pairs for XmlSerializer.
 */
using Basic;
using Basic.Device.Analysts.PlateRecognition;
using Newtonsoft.Json;
using MideDor.DevCon.Axis.Analysts.PlateRecognition;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Gardalor.RealTimeFrameProviding;
using Axis.Basic.Net;

/// <summary>
/// Searcher of plates. It uses the fflprapp application that runs on the camera.
/// </summary>
internal class PlateSearchClient
{
    /// <summary>
    /// Set once in the constructor and passed to every request. The client keeps no other state.
    /// </summary>
    readonly ConnectionParameters _connectionParameters;

    public PlateSearchClient(ConnectionParameters connectionParameters)
    {
        this._connectionParameters = connectionParameters;
    }

    /// <summary>
    /// Returns the path found in the reply's LP_BMP element, or null when the reply is empty or has
    /// no such element.
    /// </summary>
    public string SearchPlatesInfo(string searchedText, DateTime timestampFrom)
    {
        // timestampFrom is formatted by string.Format with the current culture's default date and
        // time pattern and goes into the query exactly as formatted here, while the text is escaped.
        string requestTail = string.Format("/local/fflprapp/search.cgi?text={0}&timestampfrom={1}", Uri.EscapeDataString(searchedText), timestampFrom);

        // An empty or null reply is not checked here. ExtractPlateImagePath logs it and returns
        // null.
        string data = CameraHttpClient2.ExecuteGetRequest(HttpMethod.Get, this._connectionParameters, requestTail);
        string plateImagePath = PlateEventParser3.ExtractPlateImagePath(data);

        return plateImagePath;
    }

    /// <summary>
    /// The tail is appended unescaped after the app folder. For example, "img.cgi?id=7&amp;w=2"
    /// requests "/local/fflprapp/img.cgi?id=7&amp;w=2", so a path from SearchPlatesInfo can be
    /// passed as it is.
    /// </summary>
    public byte[] GetPlateImage(string requestTail)
    {
        byte[] imageData = CameraHttpClient2.ExecuteGetRequestBytes(HttpMethod.Get, this._connectionParameters, "/local/fflprapp/" + requestTail);

        return imageData;
    }
}

internal class PlateEventParser3
{
    /// <summary>
    /// One parser instance per PlateEventParser3, reused for every event parsed through it.
    /// </summary>
    readonly OnvifMetadataEventParser<Response> _parser;

    public PlateEventParser3()
    {
        this._parser = new OnvifMetadataEventParser<Response>();
    }

    public CameraBuiltInPlateRecognitionEvent ParseEventToBuiltInPlateRecognitionEvent(string eventData)
    {
        Response parsed = this._parser.Parse(eventData);

        // A null parse result, or one without Event, gives null here.
        if (parsed?.Event == null)
            return null;

        // Only Event is null-checked. NotificationMessage, Topic and Text are dereferenced
        // directly, so an event that reaches this point must carry all of them.
        string eventItemName = parsed.Event.NotificationMessage.Topic.Text;

        // A case-sensitive substring test, so any topic that contains ALPV.AllPlates passes, even
        // inside a longer topic path. Every other topic gives null.
        if (!eventItemName.Contains("ALPV.AllPlates"))
            return null;

        // These defaults stand for any item the event doesn't carry: empty strings, and the
        // current UTC time as the timestamp.
        string plate = string.Empty;
        string direction = string.Empty;
        string country = string.Empty;
        DateTime timestamp = DateTime.UtcNow;

        List<SimpleItem2> eventItems = parsed.Event.NotificationMessage.Message.Message.Data.SimpleItem;
        // Only the Data items are read, and the Source items are ignored. Names must match
        // exactly, and if a name repeats, the last value wins.
        foreach (SimpleItem2 item in eventItems)
        {
            if (item.Name == "text")
            {
                plate = item.Value;
            }
            if (item.Name == "carMoveDirection")
            {
                direction = item.Value;
            }
            if (item.Name == "country")
            {
                country = item.Value;
            }
            if (item.Name == "frame_timestamp")
            {
                // long.Parse throws on an empty or non-numeric value, which ends the whole parse.
                // A value of 0 keeps the UtcNow default.
                long unixTime = long.Parse(item.Value);
                if (unixTime != 0)
                {
                    // The conversion is asked for DateTimeKind.Utc, so the event time is UTC, like
                    // the default.
                    timestamp = TimeConverter.FromUnixTime(unixTime, DateTimeKind.Utc);
                }
            }
        }

        // The third and fifth arguments are fixed at null and 0. Only plate, direction, country
        // and timestamp come from the event.
        CameraBuiltInPlateRecognitionEvent resultingEvent = new CameraBuiltInPlateRecognitionEvent(plate, direction, null, country, 0, timestamp);
        return resultingEvent;
    }

    /// <summary>
    /// Static, so the search client calls it without an instance. An empty or null reply is logged
    /// and yields null.
    /// </summary>
    public static string ExtractPlateImagePath(string cameraResponse)
    {
        if (string.IsNullOrEmpty(cameraResponse))
        {
            Logger.Log("Error while executing the plate info request");
            return null;
        }

        // The dot doesn't match line breaks, so the path must sit on one line between the opening
        // and closing tags.
        Match match = Regex.Match(cameraResponse, "<LP_BMP>(?<plateImagePath>(.*))</LP_BMP>");
        if (!match.Success)
            return null;

        // Only "&amp;" is unescaped, so "img.cgi?id=7&amp;w=2" becomes "img.cgi?id=7&w=2". Other
        // XML entities stay as they are.
        string plateImagePath = match.Groups["plateImagePath"].Value.Replace("&amp;", "&");
        return plateImagePath;
    }
}

#region Classes for XML deserialization

[XmlRoot(ElementName = "Topic", Namespace = "http://docs.oasis-open.org/wsn/b-2")]
public class NotificationTopic
{
    string dialect;
    string text;
    [XmlAttribute(AttributeName = "Dialect")]
    public string Dialect
    {
        get { return dialect; }
        set { dialect = value; }
    }
    /// <summary>
    /// XmlText binds the element's inner text to Text, and the Dialect attribute is kept apart from
    /// it.
    /// </summary>
    [XmlText]
    public string Text
    {
        get { return text; }
        set { text = value; }
    }
}

[XmlRoot(ElementName = "ProducerReference", Namespace = "http://docs.oasis-open.org/wsn/b-2")]
public class NotificationProducerReference
{
    string address;
    [XmlElement(ElementName = "Address", Namespace = "http://www.w3.org/2005/08/addressing")]
    public string Address
    {
        get { return address; }
        set { address = value; }
    }
}

/// <summary>
/// One Name/Value pair, both read from attributes. A missing attribute leaves its property null.
/// </summary>
[XmlRoot(ElementName = "SimpleItem", Namespace = "http://www.onvif.org/ver10/schema")]
public class SimpleItem2
{
    string name;
    string value;
    [XmlAttribute(AttributeName = "Name")]
    public string Name
    {
        get { return name; }
        set { name = value; }
    }
    [XmlAttribute(AttributeName = "Value")]
    public string Value
    {
        get { return value; }
        set { this.value = value; }
    }
}

[XmlRoot(ElementName = "Source", Namespace = "http://www.onvif.org/ver10/schema")]
public class MessageSource
{
    List<SimpleItem2> simpleItem;
    /// <summary>
    /// XmlElement on a list means the SimpleItem elements sit directly inside Source with no
    /// wrapping element, giving one list entry per element.
    /// </summary>
    [XmlElement(ElementName = "SimpleItem", Namespace = "http://www.onvif.org/ver10/schema")]
    public List<SimpleItem2> SimpleItem
    {
        get { return simpleItem; }
        set { simpleItem = value; }
    }
}

[XmlRoot(ElementName = "Data", Namespace = "http://www.onvif.org/ver10/schema")]
public class MessageData
{
    List<SimpleItem2> simpleItem;
    [XmlElement(ElementName = "SimpleItem", Namespace = "http://www.onvif.org/ver10/schema")]
    public List<SimpleItem2> SimpleItem
    {
        get { return simpleItem; }
        set { simpleItem = value; }
    }
}

[XmlRoot(ElementName = "Message", Namespace = "http://www.onvif.org/ver10/schema")]
public class Message
{
    MessageSource source;
    MessageData data;
    string utcTime;
    [XmlElement(ElementName = "Source", Namespace = "http://www.onvif.org/ver10/schema")]
    public MessageSource Source
    {
        get { return source; }
        set { source = value; }
    }
    [XmlElement(ElementName = "Data", Namespace = "http://www.onvif.org/ver10/schema")]
    public MessageData Data
    {
        get { return data; }
        set { data = value; }
    }
    /// <summary>
    /// UtcTime keeps the raw attribute string and is not parsed into a DateTime.
    /// </summary>
    [XmlAttribute(AttributeName = "UtcTime")]
    public string UtcTime
    {
        get { return utcTime; }
        set { utcTime = value; }
    }
}

/// <summary>
/// Two classes map elements named Message. This one is the wsnt Message, and its child in the ONVIF
/// schema namespace is the Message class.
/// </summary>
[XmlRoot(ElementName = "Message", Namespace = "http://docs.oasis-open.org/wsn/b-2")]
public class NotificationBody
{
    Message message;
    [XmlElement(ElementName = "Message", Namespace = "http://www.onvif.org/ver10/schema")]
    public Message Message
    {
        get { return message; }
        set { message = value; }
    }
}

[XmlRoot(ElementName = "NotificationMessage", Namespace = "http://docs.oasis-open.org/wsn/b-2")]
public class NotificationMessage2
{
    NotificationTopic topic;
    NotificationProducerReference producerReference;
    NotificationBody message;
    string tns1;
    string tnsAxis;
    string wsnt;
    string wsa5;
    [XmlElement(ElementName = "Topic", Namespace = "http://docs.oasis-open.org/wsn/b-2")]
    public NotificationTopic Topic
    {
        get { return topic; }
        set { topic = value; }
    }
    [XmlElement(ElementName = "ProducerReference", Namespace = "http://docs.oasis-open.org/wsn/b-2")]
    public NotificationProducerReference ProducerReference
    {
        get { return producerReference; }
        set { producerReference = value; }
    }
    [XmlElement(ElementName = "Message", Namespace = "http://docs.oasis-open.org/wsn/b-2")]
    public NotificationBody Message
    {
        get { return message; }
        set { message = value; }
    }
    /// <summary>
    /// Attributes in the xmlns namespace capture namespace declarations on the element, such as the
    /// URI declared for the tns1 prefix.
    /// </summary>
    [XmlAttribute(AttributeName = "tns1", Namespace = "http://www.w3.org/2000/xmlns/")]
    public string Tns1
    {
        get { return tns1; }
        set { tns1 = value; }
    }
    [XmlAttribute(AttributeName = "tnsaxis", Namespace = "http://www.w3.org/2000/xmlns/")]
    public string TnsAxis
    {
        get { return tnsAxis; }
        set { tnsAxis = value; }
    }
    [XmlAttribute(AttributeName = "wsnt", Namespace = "http://www.w3.org/2000/xmlns/")]
    public string Wsnt
    {
        get { return wsnt; }
        set { wsnt = value; }
    }
    [XmlAttribute(AttributeName = "wsa5", Namespace = "http://www.w3.org/2000/xmlns/")]
    public string Wsa5
    {
        get { return wsa5; }
        set { wsa5 = value; }
    }
}

#endregion
