/*
 * Defines the JSON shapes for a REST channel API: channel descriptions with connection, archive
 * and analysis settings, channel status, server bindings, error messages and lists of created ids.
 * Most settings are nullable, so a value left out of a request can be told apart from false or
 * zero. Enum fields carry StringEnumConverter and are written as their names rather than numbers.
 * RestChannelDescription extends RestChannelBriefDescription and uses JsonProperty Order so the
 * brief fields come first. Per-stream settings are grouped in RestStreamsSettings, next to older
 * flat Main/Alt fields that are marked obsolete.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Gardalor.Rest;
using Gardalor.Rest.Exceptions;
using Gardalor.Config;
using FaceDetector.Common;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;

namespace Gardalor.ClientServer.Rest.Channels.JsonObjects
{
    /// <summary>
    /// Settings for one video stream. Null fields mean "not specified" in both directions.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class RestStreamSettings
    {
        /// <summary>
        /// Null leaves the stream's on/off state unspecified rather than turning it off.
        /// </summary>
        public bool? VideoStreamEnabled;

        [JsonConverter(typeof(StringEnumConverter))]
        public VideoStreamFormats? VideoFormat;

        /// <summary>
        /// Extra stream parameters as free text; nothing here checks their format.
        /// </summary>
        public string VideoAdditionalParams;

        [JsonConverter(typeof(StringEnumConverter))]
        public RotationModes? RotationMode;

        /// <summary>
        /// Each role is written as its enum name instead of a number.
        /// </summary>
        [JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
        public List<CameraStreamRole> Roles;
    }

    /// <summary>
    /// Holds up to four per-stream blocks, from main to third alternative; any of them may be null
    /// when that stream is not described.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class RestStreamsSettings
    {
        public RestStreamSettings MainStreamSettings;
        public RestStreamSettings AlternativeStreamSettings;
        public RestStreamSettings SecondAlternativeStreamSettings;
        public RestStreamSettings ThirdAlternativeStreamSettings;
    }

    /// <summary>
    /// Each analysis feature is an enabled flag plus an optional details object; the two are
    /// independent fields, so details can arrive without the flag and the reverse.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class RestAnalyzeSettings
    {
        public bool? MotionDetectorEnabled;
        public RestMotionDetectorSettings MotionDetectorSettings;

        /// <summary>
        /// Kept for older clients. ModifySecChannel ignores it whenever stream settings are also
        /// supplied.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [Obsolete("Use StreamsSettings property")]
        public StreamTypes? AnalyzeStreamType;

        public bool? FaceDetectorEnabled;

        /// <summary>
        /// Written as the enum name; null means the mode is not specified.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public FdModes? FaceDetectorMode;
        public bool? InteractiveSearchEnabled;
        public RestInteractiveSearchSettings InteractiveSearchSettings;
        /// <summary>
        /// True only when the analytics binding equals the remote template id. On write it only
        /// takes effect in service mode.
        /// </summary>
        public bool? IsUseRemoteVideoAnalyticsServer;
    }

    /// <summary>
    /// Archive options for one channel; every field is nullable, so a partial object describes only
    /// the values it carries.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class RestArchiveSettings
    {
        /// <summary>
        /// Inverted relative to the stored flag: true means archiving is off.
        /// </summary>
        public bool? ArchivingDisabled;

        [JsonConverter(typeof(StringEnumConverter))]
        public ChannelArchiveModes? ArchivingMode;

        [JsonConverter(typeof(StringEnumConverter))]
        [Obsolete("Use StreamsSettings property")]
        public StreamTypes? ArchivingVideoStreamType;

        /// <summary>
        /// Measured in days and may be fractional.
        /// </summary>
        public double? ArchivingMinDeepnessInDays;
        /// <summary>
        /// Upper bound of the archive depth, in days like the minimum; this type does not check
        /// that it is at least the minimum.
        /// </summary>
        public double? ArchivingMaxDeepnessInDays;
        public bool? ArchivingSoundDisabled;
        /// <summary>
        /// Seconds recorded before and after a motion event; any int fits, and no range check is
        /// made here.
        /// </summary>
        public int? PreMotionDetectionRecSecs;
        public int? PostMotionDetectionRecSecs;
        public bool? LimitRecordFpsAndOnlyIndepFramesEnabled;
        /// <summary>
        /// Rate used together with the limit flag above it.
        /// </summary>
        public int? LimitedRecordFps;
        public bool? DeviceArchiveEnabled;
        public bool? DeviceArchiveAutoSynchronizationEnabled;
    }

    /// <summary>
    /// Connection details of the camera, its streams and device features.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class RestConnectionSettings
    {
        /// <summary>
        /// Not nullable, unlike most fields here, so it is always written and cannot mean "not
        /// specified".
        /// </summary>
        public Guid ModelId;
        public string Hostname;
        public string Login;
        public string Password;

        /// <summary>
        /// Newer per-stream form of the obsolete flat Main/Alt video fields in this class.
        /// </summary>
        public RestStreamsSettings StreamsSettings;

        [JsonConverter(typeof(StringEnumConverter))]
        [Obsolete("Use StreamsSettings property")]
        public VideoStreamFormats? MainVideoStreamFormat;

        [Obsolete("Use StreamsSettings property")]
        public bool? AltVideoStreamEnabled;

        [Obsolete("Use StreamsSettings property")]
        [JsonConverter(typeof(StringEnumConverter))]
        public VideoStreamFormats? AltVideoStreamFormat;

        public bool? SoundReceivingEnabled;
        public bool? PtzEnabled;
        public bool? Ipv6Enabled;
        public bool? MultiChannelServerEnabled;
        /// <summary>
        /// Channel number on a multichannel server; read alongside MultiChannelServerEnabled.
        /// </summary>
        public int? MultiChannelServerChannelNum;
        public bool? IoProcessingEnabled;
        public bool? SoundTransmittingEnabled;
        /// <summary>
        /// Per-port pairs of the default and actual values.
        /// </summary>
        public List<RestExternalNetworkPortInfo> ExternalNetworkPorts;
        /// <summary>
        /// Nullable volume with no range enforced by this type.
        /// </summary>
        public int? SoundVolume;

        [Obsolete("Use StreamsSettings property")]
        public string MainVideoAdditionalParams;

        [Obsolete("Use StreamsSettings property")]
        public string AltVideoAdditionalParams;

        [Obsolete("Use StreamsSettings property")]
        [JsonConverter(typeof(StringEnumConverter))]
        public RotationModes? MainStreamRotationMode;

        [JsonConverter(typeof(StringEnumConverter))]
        [Obsolete("Use StreamsSettings property")]
        public RotationModes? AltStreamRotationMode;
        public bool? DirectNetworkConnectionToCameraEnabled;
        public bool? GpuClientVideoDecodingEnabled;
        public bool? AlternativeVideoDecoderEnabled;
        public bool? IsSecureConnectionEnabled;
    }

    /// <summary>
    /// One network port entry; its fields are not nullable, so each is always serialized.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class RestExternalNetworkPortInfo
    {
        public int DefaultPortValue;
        public int PortValue;
        /// <summary>
        /// Tells whether the port value is set from outside rather than left at its default.
        /// </summary>
        public bool IsExternallyDefined;
    }

    /// <summary>
    /// Object size limits for the indexer; the bounds are floats, and this type neither states
    /// their units nor checks that min is at most max.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class RestInteractiveSearchSettings
    {
        public bool? IndexatorEnabled;
        public bool? IndexatorProportionsEnabled;
        public float? IndexatorMinObjWidth;
        public float? IndexatorMinObjHeight;
        public float? IndexatorMaxObjWidth;
        public float? IndexatorMaxObjHeight;
    }

    [Serializable]
    [GardalorSerializable]
    public class RestMotionDetectorSettings
    {
        public bool? BuildInCameraDetectorEnabled;
        public bool? GenerationOfEventMotionStartAndEndEnabled;
        public bool? DetectOnlyIndependentFrames;
        public bool? CustomFpsEnabled;
        public int? CustomFpsValue;
        /// <summary>
        /// Null leaves the zones unspecified; an empty list is a distinct value.
        /// </summary>
        public List<RestMotionDetectorZone> Zones;
    }

    [Serializable]
    [GardalorSerializable]
    public class RestMotionDetectorZone
    {
        /// <summary>
        /// Identifies the zone; Name is separate text and is not checked to be unique.
        /// </summary>
        public Guid Id;
        public string Name;
        public float? MinObjWidth;
        public float? MinObjHeight;
    }

    /// <summary>
    /// The minimal id-and-name view of a channel, which the full description extends.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class RestChannelBriefDescription
    {
        /// <summary>
        /// A negative Order puts the brief fields first in the JSON, ahead of the Order -2
        /// description fields.
        /// </summary>
        [JsonProperty(Order = -3)]
        public Guid Id;

        [JsonProperty(Order = -3)]
        public string Name;
    }

    [Serializable]
    [GardalorSerializable]
    public class RestChannelDescription : RestChannelBriefDescription
    {
        /// <summary>
        /// Order -2 puts these after the -3 brief fields and ahead of members with no Order, which
        /// Json.NET treats as -1.
        /// </summary>
        [JsonProperty(Order = -2)]
        public bool? Disabled;

        /// <summary>
        /// Without NullValueHandling, a null here is still written as JSON null, unlike the
        /// sections below.
        /// </summary>
        [JsonProperty(Order = -2)]
        public RestServerBindingsSettings ServerBindingsSettings;

        [JsonProperty(Order = -2)]
        public Guid? ParentSecObjectId;

        /// <summary>
        /// Null sections are omitted from the JSON, so a short description carries only the id,
        /// name and binding fields.
        /// </summary>
        [JsonProperty(Order = -2, NullValueHandling = NullValueHandling.Ignore)]
        public string Description;

        [JsonProperty(Order = -2, NullValueHandling = NullValueHandling.Ignore)]
        public RestConnectionSettings ConnectionSettings;

        [JsonProperty(Order = -2, NullValueHandling = NullValueHandling.Ignore)]
        public RestArchiveSettings ArchiveSettings;

        [JsonProperty(Order = -2, NullValueHandling = NullValueHandling.Ignore)]
        public RestAnalyzeSettings AnalyzeSettings;
    }

    /// <summary>
    /// Runtime status of one channel; the numeric fields are not nullable, so they are always
    /// written.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    internal class RestChannelStatus
    {
        public Guid Id;
        public string Name;

        /// <summary>
        /// Kept for older clients. Per-stream values live in StreamsStatuses.
        /// </summary>
        [Obsolete("Используйте StreamsStatuses")]
        public bool AltEnabled;

        /// <summary>
        /// Obsolete single receive rate; StreamsStatuses carries per-stream values.
        /// </summary>
        [Obsolete("Используйте StreamsStatuses")]
        public double ReceiveVideoMbps;

        [Obsolete("Используйте StreamsStatuses")]
        public double ReceiveAltVideoMbps;

        /// <summary>
        /// One entry for each stream type of the channel.
        /// </summary>
        public IEnumerable<StreamStatus2> StreamsStatuses;
        /// <summary>
        /// Write rate, not marked obsolete, so it stays a channel-level figure.
        /// </summary>
        public double WriteVideoMbps;
        /// <summary>
        /// Status as free text; this type defines no fixed set of values.
        /// </summary>
        public string Status;

    }

    /// <summary>
    /// Server roles for a channel; a null id means that role is not specified.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class RestServerBindingsSettings
    {
        public Guid? OwnerServerId;
        public Guid? ReservedServerId;
        public Guid? ReplicationServerId;
        public Guid? VideoAnalyticsServerId;
    }

    /// <summary>
    /// Error body returned to REST clients with a single message.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class RestErrorDescription
    {
        public string ErrorMessage;

        /// <summary>
        /// Parameterless constructor lets serializers create the object and then fill ErrorMessage.
        /// </summary>
        public RestErrorDescription()
        {
        }

        public RestErrorDescription(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }
    }

    /// <summary>
    /// Response body listing the ids of objects a request created.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class RestObjectsCreated
    {
        public List<Guid> CreatedObjectsIds;

        public RestObjectsCreated()
        {
        }

        public RestObjectsCreated(List<Guid> createdObjectsIds)
        {
            // Keeps the caller's list reference, so later changes to that list show up in this
            // object.
            CreatedObjectsIds = createdObjectsIds;
        }
    }
}
