/*
 * Describes one device model's capabilities for REST. It has nullable flags for alternate streams,
 * multi-channel server, device archive, PTZ, sound and I/O, lists of supported video formats for
 * each stream, and default external network ports.
 */
using System;
using System.Collections.Generic;
using Gardalor.Config;
using Newtonsoft.Json;

namespace ConfigStorage.Rest.Configure.Objects.DeviceManufacturers
{
    [Serializable]
    [GardalorSerializable]
    internal class RestDeviceModel
    {
        public Guid Id;
        public string Name;
        /// <summary>
        /// The flags are nullable, so a value that is not set stays null instead of becoming false.
        /// </summary>
        public bool? AltStreamSupported;
        public bool? SecondAltStreamSupported;
        public bool? ThirdAltStreamSupported;
        public bool? MultiChannelServerSupported;
        public bool? DeviceArchiveSupported;
        public bool? PtzSupported;
        public bool? SoundReceivingSupported;
        public bool? SoundTransmittingSupported;
        public bool? IoProcessingEnabledSupported;
        /// <summary>
        /// StringEnumConverter writes each list item as its VideoStreamFormats member name rather
        /// than a number.
        /// </summary>
        [JsonProperty(ItemConverterType = typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public List<VideoStreamFormats> MainVideoStreamFormatsSupported;
        [JsonProperty(ItemConverterType = typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public List<VideoStreamFormats> AltVideoStreamFormatsSupported;
        [JsonProperty(ItemConverterType = typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public List<VideoStreamFormats> SecondAltVideoStreamFormatsSupported;
        [JsonProperty(ItemConverterType = typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public List<VideoStreamFormats> ThirdAltVideoStreamFormatsSupported;
        public List<int> DefaultExternalNetworkPorts;
    }
}
