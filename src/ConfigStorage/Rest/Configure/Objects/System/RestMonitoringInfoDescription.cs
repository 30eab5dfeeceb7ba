/*
 * Monitoring settings for REST: enable flags, password, target URL, push interval in seconds, the
 * servers to include, and proxy settings that name a proxy server by id.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ConfigStorage.Rest.Configure.Objects.System
{
    [Serializable]
    [GardalorSerializable]
    public class RestMonitoringInfoDescription
    {
        public bool MonitoringEnabled { get; set; }
        public string Password { get; set; }
        public string MonitoringUrl { get; set; }
        public bool MonitoringNewServerEnabled { get; set; }
        /// <summary>
        /// IncludeAllServers is left out of the JSON when null, while the other members follow the
        /// serializer's default null handling.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? IncludeAllServers { get; set; }
        public List<Guid> ServerIds { get; set; }
        public int MonitoringPushIntervalSeconds { get; set; }
        public RestMonitoringProxySettings ProxySettings { get; set; }
    }

    [Serializable]
    [GardalorSerializable]
    public class RestMonitoringProxySettings
    {
        public bool ProxyServerEnabled { get; set; }
        public Guid ProxyServerId { get; set; }
    }
}
