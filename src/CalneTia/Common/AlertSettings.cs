using Newtonsoft.Json;

namespace CalneTia.Common
{
    /// <summary>
    /// Alert settings of an event
    /// </summary>
    public class AlertSettings
    {
        /// <summary>
        /// Notification code 
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; }

        /// <summary>
        /// Notification name 
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Notification description 
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Notification enabled 
        /// </summary>
        [JsonProperty("enable_alert")]
        public string EnableAlert { get; set; }

        /// <summary>
        /// Whether the event can raise an alert
        /// </summary>
        [JsonProperty("alertable")]
        public string Alertable { get; set; }

        /// <summary>
        /// Alert name
        /// </summary>
        [JsonProperty("alert_name")]
        public string AlertName { get; set; }

        /// <summary>
        /// Alert message
        /// </summary>
        [JsonProperty("alert_message")]
        public string AlertMessage { get; set; }
    }
}
