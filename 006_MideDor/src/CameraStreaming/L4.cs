/*
 * Holds plain JSON-mapped data with no logic of its own. It defines a rectangle of four double
 * coordinates and an event envelope carrying the sender's network identity, channel, timestamp,
 * event type and state, plus an array of face capture records. Newtonsoft.Json fills both through
 * the public setters, matching keys by the JsonProperty names rather than by the C# property
 * names.
 */
using Newtonsoft.Json;

namespace CameraStreaming
{
    internal class RegionRectangle
    {
        /// <summary>
        /// These backing fields stay 0 when the matching key is absent from the JSON.
        /// </summary>
        private double height;
        private double width;
        private double x;
        private double y;

        [JsonProperty("height")]
        public double Height
        {
            get { return height; }
            set { height = value; }
        }

        [JsonProperty("width")]
        public double Width
        {
            get { return width; }
            set { width = value; }
        }

        [JsonProperty("x")]
        public double X
        {
            get { return x; }
            set { x = value; }
        }

        [JsonProperty("y")]
        public double Y
        {
            get { return y; }
            set { y = value; }
        }
    }
}

namespace MideDor.DevCon.VeldeDor.Models.DS_2XXXXXX.Alarms.Thermal.Json
{
    internal class JsonEvent
    {
        [JsonProperty("ipAddress")]
        public string IpAddress { get; set; }
        [JsonProperty("portNo")]
        public long PortNo { get; set; }
        [JsonProperty("protocol")]
        public string Protocol { get; set; }
        [JsonProperty("macAddress")]
        public string MacAddress { get; set; }
        [JsonProperty("channelID")]
        public long ChannelId { get; set; }
        /// <summary>
        /// DateTimeOffset keeps the UTC offset written in the timestamp string.
        /// </summary>
        [JsonProperty("dateTime")]
        public System.DateTimeOffset DateTime { get; set; }
        [JsonProperty("activePostCount")]
        public long ActivePostCount { get; set; }
        [JsonProperty("eventType")]
        public string EventType { get; set; }
        [JsonProperty("eventState")]
        public string EventState { get; set; }
        [JsonProperty("eventDescription")]
        public string EventDescription { get; set; }
        [JsonProperty("channelName")]
        public string ChannelName { get; set; }
        /// <summary>
        /// This stays null when the payload has no faceCapture key.
        /// </summary>
        [JsonProperty("faceCapture")]
        public FaceCaptureRecord[] FaceCapture { get; set; }
    }
}
