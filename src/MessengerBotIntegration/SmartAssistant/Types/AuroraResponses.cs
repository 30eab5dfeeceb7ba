/*
 * Data types for server replies, search hits, person notifications and plugin lists, serialised
 * with Newtonsoft.Json. PayloadWrapper pairs an HTTP status code and an error message with a typed
 * payload, and its non-generic form carries only the status and the error. JSON names come from
 * JsonProperty where one is given; otherwise they come from the property names.
 */
namespace MessengerBotIntegration.SmartAssistant.Types
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using Newtonsoft.Json;

    [Serializable]
    [GardalorSerializable]
    public class PayloadWrapper<TPayloadType>
    {
        /// <summary>
        /// HttpStatusCode is an enum, so Json.NET writes it as its number unless a
        /// StringEnumConverter is configured.
        /// </summary>
        public HttpStatusCode Code { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// The JSON name equals the property name, so this attribute only pins that name.
        /// </summary>
        [JsonProperty("Payload")]
        public TPayloadType Payload { get; set; }
    }

    [Serializable]
    [GardalorSerializable]
    public class PayloadWrapper
    {
        public HttpStatusCode Code { get; set; }
        public string ErrorMessage { get; set; }
    }

    [Serializable]
    [GardalorSerializable]
    public class PersonSearchResult
    {
        /// <summary>
        /// There is no parameterless constructor, so code that creates a result must supply the
        /// camera, the time and the photo together.
        /// </summary>
        public PersonSearchResult(System.Guid cameraId, DateTime foundTimeUtc, string photoBase64)
        {
            FoundTimeUtc = foundTimeUtc;
            CameraId = cameraId;
            PhotoBase64 = photoBase64;
        }
        [JsonProperty("camera_id")]
        public System.Guid CameraId { get; set; }

        /// <summary>
        /// No custom converter is attached here, so this time uses the serializer's default date
        /// format, unlike ModificationTimeUtc in the person types.
        /// </summary>
        [JsonProperty("found_time_utc")]
        public DateTime FoundTimeUtc { get; set; }

        [JsonProperty("photo_base64")]
        public string PhotoBase64 { get; set; }
    }

    [Serializable]
    [GardalorSerializable]
    public class PersonNotificationResponse
    {
        [JsonProperty("ServerId")]
        public Guid ServerId { get; set; }

        /// <summary>
        /// The C# name differs from its JSON key "UsersToNotify", so searches by the JSON name will
        /// not find this property.
        /// </summary>
        [JsonProperty("UsersToNotify")]
        public List<Guid> UsersToNotification { get; set; }

        [JsonProperty("CameraId")]
        public Guid CameraId { get; set; }

        [JsonProperty("CameraName")]
        public string CameraName { get; set; }

        [JsonProperty("PersonId")]
        public Guid PersonId { get; set; }

        [JsonProperty("FirstName")]
        public string FirstName { get; set; }

        [JsonProperty("LastName")]
        public string LastName { get; set; }

        [JsonProperty("Patronymic")]
        public string Patronymic { get; set; }

        [JsonProperty("PhotoBase64")]
        public string PhotoBase64 { get; set; }

        /// <summary>
        /// Uses the serializer's default date handling, with no millisecond converter.
        /// </summary>
        [JsonProperty("DateTime")]
        public DateTime DateTime { get; set; }

        [JsonProperty("EventType")]
        public string EventType { get; set; }
    }

    [Serializable]
    [GardalorSerializable]
    public class ServerResponse
    {
        /// <summary>
        /// With no JsonProperty, this property is serialised under its C# name RequestId.
        /// </summary>
        public Guid RequestId { get; set; }

        /// <summary>
        /// The response travels as a plain string under the key "Response" rather than as a nested
        /// object.
        /// </summary>
        [JsonProperty("Response")]
        public string ResponsePayload { get; set; }
    }

    [Serializable]
    [GardalorSerializable]
    public class PluginInfo
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
    }

    [Serializable]
    [GardalorSerializable]
    public class PluginsConfiguration
    {
        /// <summary>
        /// When reading JSON, Json.NET fills this IEnumerable with a List.
        /// </summary>
        [JsonProperty("plugins")]
        public IEnumerable<PluginInfo> PluginsConfigurationsCollection { get; set; }
    }

}
