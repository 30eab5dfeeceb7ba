using Newtonsoft.Json;
using System;

namespace CalneTia.Common
{
    /// <summary>
    /// Logout/session timeout event
    /// </summary>
    internal class LogoutOrSessiontimeout : EventMsg
    {
        /// <summary>
        /// User ID
        /// </summary>
        [JsonProperty("user_id")]
        public string UserId { get; set; }

        /// <summary>
        /// BioStar 2 session ID
        /// </summary>
        [JsonProperty("bs_session_id")]
        public string BsSessionId { get; set; }

        /// <summary>
        /// Occurrence time
        /// </summary>
        [JsonProperty("date_time")]
        public DateTime DateTime { get; set; }
    }
}
