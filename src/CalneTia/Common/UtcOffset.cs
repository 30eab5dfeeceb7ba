using Newtonsoft.Json;

namespace CalneTia.Common
{
    /// <summary>
    /// UTC offset information
    /// </summary>
    public class UtcOffset
    {
        /// <summary>
        /// Half-hour part of the offset
        /// </summary>
        [JsonProperty("half")]
        public string Half { get; set; }

        /// <summary>
        /// Hour part of the offset
        /// </summary>
        [JsonProperty("hour")]
        public string Hour { get; set; }

        /// <summary>
        /// Negative offset flag
        /// </summary>
        [JsonProperty("negative")]
        public string Negative { get; set; }
    }
}
