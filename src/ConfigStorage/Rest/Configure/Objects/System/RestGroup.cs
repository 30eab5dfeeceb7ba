/*
 * Defines the REST shape of a user group. RestGroup extends the short description (id, name,
 * configuring type) with a comment and option blocks for junior-admin rights, workplace features,
 * channel access and web or mobile access. Almost every option is a nullable bool, so an omitted
 * value stays null instead of becoming false.
 */
using System;
using System.Collections.Generic;
using Gardalor.Archiving;
using Gardalor.Config;
using Newtonsoft.Json;

namespace ConfigStorage.Rest.Configure.Objects.System
{
    [Serializable]
    [GardalorSerializable]
    internal class RestGroup : RestGroupDescription
    {
        public RestGroupConfiguringJuniorAdminOptions ConfiguringJuniorAdminOptions;
        public RestGroupWorkplaceOptions WorkplaceOptions;
        public RestGroupChannelsAccessOptions ChannelsAccessOptions;
        public RestGroupWebAndMobileOptions WebAndMobileOptions;
        public string Comment;
    }

    [Serializable]
    [GardalorSerializable]
    internal class RestGroupChannelsAccessOptions
    {
        /// <summary>
        /// Channels allowed for live view and for archive are kept as separate id lists.
        /// </summary>
        public bool? AllowedOnePermissionForRealtimeAndArchiveEnabled;
        public List<Guid> ChannelsRealtimeAllowed;
        public List<Guid> ChannelsArchiveAllowed;
        public bool? AccessToNewCameraEnabled;
    }

    [Serializable]
    [GardalorSerializable]
    internal class RestGroupConfiguringJuniorAdminOptions
    {
        public bool? ConfigureChannelsEnabled;
        public bool? ConfigureAddChannelsEnabled;
        public bool? ConfigureModifyChannelsEnabled;
        public bool? ConfigureServersEnabled;
        public bool? ConfigureRemoveChannelsEnabled;
        /// <summary>
        /// Ids of the channels this group may configure.
        /// </summary>
        public List<Guid> ConfigureChannelsAllowed;
        public bool? ConfigureVideowallEnabled;
    }

    [Serializable]
    [GardalorSerializable]
    internal class RestGroupDescription
    {
        /// <summary>
        /// Json.NET sorts members without an explicit order as -1, so Order -2 writes Id, Name and
        /// ConfiguringType first, even though they are declared in the base class.
        /// </summary>
        [JsonProperty(Order = -2)]
        public Guid Id;

        [JsonProperty(Order = -2)]
        public string Name;

        /// <summary>
        /// The configuring type is written by enum name and stays null when not set.
        /// </summary>
        [JsonProperty(Order = -2)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ConfiguringType? ConfiguringType;
    }

    [Serializable]
    [GardalorSerializable]
    internal class RestGroupWebAndMobileOptions
    {
        public bool? MobilePushReceivingEnabled;
        public bool? TranscodedVideoFromMobileServerEnabled;
        public bool? VideoViaWebEnabled;
    }

    [Serializable]
    [GardalorSerializable]
    internal class RestGroupWorkplaceOptions
    {
        public bool? ConfigurationEnabled;
        public bool? ShutdownEnabled;
        public bool? ChangeChannelModeEnabledEnabled;
        public bool? ManageRecEnabled;
        public bool? AccessExpertModeEnabled;
        public bool? PtzEnabled;
        public bool? ReceiveSoundEnabled;
        public bool? TransmitSoundEnabled;
        public bool? ExportVideoEnabled;
        public bool? ExportVideoToAviEnabled;
        public bool? ReceiveMainStreamEnabled;
        public bool? UnifiedLogEnabled;
        public bool? UnifiedLogAccessToAllUsersEnabled;
        /// <summary>
        /// A single nullable EventRootTypes value, written by enum name.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public EventRootTypes? UnifiedLogForbiddenEventTypes;
        public bool? ArchiveMarksEnabled;
        public bool? InteractiveSearchEnabled;
        public bool? ReportsEnabled;
        public bool? AnalystPluginsEditingEnabled;
        public bool? PlansEnabled;
        public bool? CreateViewsEnabled;
        public bool? VideowallBrowsingEnabled;
        public bool? ChatReceiveMessagesEnabled;
        public bool? ChatSendMessagesEnabled;
        public bool? ChangePasswordEnabled;
        public bool? DelayedClientReloadEnabled;
        public bool? RemoveBlurringEnabled;
        public bool? RunUserScenariosEnabled;
        public bool? WorkWithCellEnabled;
        public bool? UseDatabaseEnabled;
        public bool? AcceptAlarmWithoutConfirmationEnabled;
        /// <summary>
        /// PtzPriority is the only numeric option in this block, and it is nullable.
        /// </summary>
        public int? PtzPriority;
        /// <summary>
        /// Allowed grid types, each written by enum name.
        /// </summary>
        [JsonProperty(ItemConverterType = typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public List<GridTypes> GridTypesAllowed;
        /// <summary>
        /// Ids of analytic modules and plans this group may not use.
        /// </summary>
        public List<Guid> AnaliticModulesForbidden;
        public List<Guid> PlansForbidden;
    }
}
