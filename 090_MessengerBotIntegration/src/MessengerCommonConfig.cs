using System;
using System.Collections.Generic;
using Gardalor.Config.XmlSerialization;

namespace Gardalor.MessengerBotIntegration.DataTransferObject
{
    /// <summary>
    /// The system's configuration as the messenger bot and smart assistant services are sent it
    /// (<see cref="MessengerConfigConverter"/>): servers, channels, users and their groups' rights.
    /// </summary>
    public class MessengerCommonConfig
    {
        public IEnumerable<XmlServerInfo> Servers { get; set; }
        public string ServerVersion { get; set; }
        public string ProductType { get; set; }
        public string BrandName { get; set; }
        public IEnumerable<XmlChannelInfo> Channels { get; set; }
        public IEnumerable<UserInfo> Users { get; set; }
        public IEnumerable<UserGroupInfo> UserGroups { get; set; }
    }

    /// <summary>The configuration with the system's token, as the services' hubs take it.</summary>
    public class ConfigWithSystemToken
    {
        public Guid SystemToken { get; set; }
        public MessengerCommonConfig Config { get; set; }
    }

    public class UserInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool IsBlocked { get; set; }
        public string PassHash { get; set; }
        public Guid UserGroup { get; set; }
    }

    public class UserGroupInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool CanAccessArchiveMarks { get; set; }
        public bool CanAccessReports { get; set; }
        public bool CanReceiveSound { get; set; }
        public bool CanUseArchiveExport { get; set; }
        public bool CanCreateViews { get; set; }
        public int PtzPriorityLevel { get; set; }
        public IEnumerable<Guid> ForbiddenArchiveChannels { get; set; }
        public IEnumerable<Guid> ForbiddenRealtimeChannels { get; set; }
        public IEnumerable<Guid> ForbiddenAnaliticModules { get; set; }
        public IEnumerable<Guid> ForbiddenPlans { get; set; }
        public bool CanAccessPlans { get; set; }
        public bool CanAccessSearch { get; set; }
        public bool CanAccessToAllUsersInUnifiedLog { get; set; }
        public bool CanAccessUnifiedLog { get; set; }
        public bool CanBrowsingVideowall { get; set; }
        public bool CanConfigureVideowall { get; set; }
        public bool CanConfigure { get; set; }
        public bool CanChangeChannelMode { get; set; }
        public bool CanExportVideoToAvi { get; set; }
        public bool CanManageRec { get; set; }
        public bool CanPtz { get; set; }
        public bool CanTransmitSound { get; set; }
        public bool CanAccessEditingAnalystPluginsInClient { get; set; }
    }
}

namespace Gardalor.Config.XmlSerialization
{
    /// <summary>A server of the configuration as the messenger services are sent it.</summary>
    public class XmlServerInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
    }

    /// <summary>A channel of the configuration as the messenger services are sent it.</summary>
    public class XmlChannelInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsDisabled { get; set; }
        public Guid AttachedToServer { get; set; }
        public bool IsSoundOn { get; set; }
        public bool IsArchivingEnabled { get; set; }
        public bool IsPtzOn { get; set; }
        public bool IsTransmitSoundOn { get; set; }
        public string ArchiveMode { get; set; }
        public bool IsFaceRecOn { get; set; }
    }
}
