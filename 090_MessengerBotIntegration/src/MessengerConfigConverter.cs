/*
 * Builds the messenger bot's view of the configuration out of the configurator's CommonConfig.
 * ConvertToMessengerConfig maps servers, channels, users and user groups into DTOs. Per-group
 * forbidden channel lists come from the two private helpers, which check each channel's binding.
 * Servers, channels and groups are lazy LINQ projections, so CommonConfig is read again each time
 * the result is enumerated. GetAllChannelsWithFaces separately returns the ids of channels that
 * have either of two fixed analyst ids attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.ActiveDirectory;
using Gardalor.Config;
using Gardalor.MessengerBotIntegration.DataTransferObject;


static class MessengerConfigConverter
{
    /// <summary>
    /// Walks SecChannels in order and keeps a channel's id when its AttachedAnalysts contains
    /// either fixed analyst id. If no channel matches, it returns an empty list.
    /// </summary>
    public static IEnumerable<Guid> GetAllChannelsWithFaces(this CommonConfig config)
    {
        var channelsWithFaces = new List<Guid>();
        foreach (var secChannel in config.ChannelsConfig.SecChannels)
        {
            // Both ids are parsed again on every pass of the loop. They are the same two ids
            // tested in ConvertToMessengerConfig, so the two checks should be changed together.
            var isFaceAnalystEnabled = secChannel.AttachedAnalysts.Contains(Guid.Parse("F5F3730A-715B-402D-A660-EAAE2832A613"))
                || secChannel.AttachedAnalysts.Contains(Guid.Parse("74C3C7B3-21CC-440D-9AE4-8A041EADC240"));
                        
            if (isFaceAnalystEnabled)
            {
                channelsWithFaces.Add(secChannel.Id);
            }
        }

        return channelsWithFaces;
    }

    /// <summary>
    /// Получает конфиг Мессенджер бота на основе конфигуратора
    /// </summary>
    public static MessengerCommonConfig ConvertToMessengerConfig(this CommonConfig config)
    {
        // Uses the same two analyst ids as GetAllChannelsWithFaces, but asks the channel through
        // IsAttachedAnalyst instead of searching AttachedAnalysts.
        var isFaceAnalystEnabled = new Func<SecChannel, bool>(channel =>
        channel.IsAttachedAnalyst(new Guid("F5F3730A-715B-402D-A660-EAAE2832A613")) 
            || channel.IsAttachedAnalyst(new Guid("74C3C7B3-21CC-440D-9AE4-8A041EADC240")));

        var servers = config.Servers.Select(secServer => new Gardalor.Config.XmlSerialization.XmlServerInfo()
        {
            Id = secServer.Id, 
            Name = secServer.Name, 
            Url = $"{secServer.ServerNetworkInfo.Ip}:{secServer.ServerNetworkInfo.Port}"
        });

        // The binding is looked up by channel id to fill AttachedToServer. ArchiveMode is passed
        // on as the enum's name string.
        var channels = config.ChannelsConfig.SecChannels.Select(channel => new Gardalor.Config.XmlSerialization.XmlChannelInfo()
        {
            Id = channel.Id,
            Name = channel.Name,
            Description = channel.Description,
            IsDisabled = channel.IsDisabled,
            AttachedToServer = config.ChannelsBindings[channel.Id].ServerId,
            IsSoundOn = channel.IsSoundOn,
            IsArchivingEnabled = channel.ArchiveEnabled,
            IsPtzOn = channel.IsPTZ,
            IsTransmitSoundOn = channel.IsTransmitSoundOn,
            ArchiveMode = channel.ArchiveMode.ToString(),
            IsFaceRecOn = isFaceAnalystEnabled(channel)
        });

        // Unlike the other collections, users are copied into a list at once, so later enumeration
        // does not read config.Users again.
        var users = new List<Gardalor.MessengerBotIntegration.DataTransferObject.UserInfo>();

        foreach (var user in config.Users)
        {
            users.Add(new Gardalor.MessengerBotIntegration.DataTransferObject.UserInfo()
            {
                Id = user.Id,
                Name = (user is ActiveDirectoryUser gardalorUser) ? gardalorUser.FullUserName : user.Name,
                IsBlocked = user.IsBlocked,
                PassHash = user.PassHash,
                UserGroup = user.Group.Id
            });
        }

        var userGroups = config.UserGroups.Select(userGroup => new UserGroupInfo()
        {
            Id = userGroup.Id,
            CanAccessArchiveMarks = userGroup.CanAccessArchiveMarks, 
            CanAccessReports = userGroup.CanAccessReports,
            CanReceiveSound = userGroup.CanReceiveSound, 
            CanUseArchiveExport = userGroup.CanUseArchiveExport,
            CanCreateViews = userGroup.CanCreateViews,
            Name = userGroup.Name, 
            PtzPriorityLevel = (int)userGroup.PtzPriority,
            ForbiddenArchiveChannels = GetForbiddenArchiveChannels(config, userGroup),
            ForbiddenRealtimeChannels = GetForbiddenRtChannels(config, userGroup),
            ForbiddenAnaliticModules = userGroup.ForbiddenAnaliticModules, 
            ForbiddenPlans = userGroup.ForbiddenPlans,
            CanAccessPlans = userGroup.CanAccessPlans,
            CanAccessSearch = userGroup.CanAccessSearch,
            CanAccessToAllUsersInUnifiedLog = userGroup.CanAccessToAllUsersInUnifiedLog,
            CanAccessUnifiedLog = userGroup.CanAccessUnifiedLog,
            CanBrowsingVideowall = userGroup.CanBrowsingVideowall,
            CanConfigureVideowall = userGroup.CanConfigureVideowall,
            CanConfigure = userGroup.CanConfigure,
            CanChangeChannelMode = userGroup.CanChangeChannelMode,
            CanExportVideoToAvi = userGroup.CanExportVideoToAvi,
            CanManageRec = userGroup.CanManageRec,
            CanPtz = userGroup.CanPTZ,
            CanTransmitSound = userGroup.CanTransmitSound,
            CanAccessEditingAnalystPluginsInClient = userGroup.CanAccessEditingAnalystPluginsInClient
        });

        // ServerVersion and BrandName are fixed literals. Only ProductType is read at run time,
        // from the current ProductInfo.
        var messengerConfig = new MessengerCommonConfig()
        {
            Servers = servers, 
            ServerVersion = "3.5.34", 
            ProductType = ProductInfo.GetCurrent().GetProductTypeName(), 
            BrandName = "Brirarel",
            Channels = channels, 
            Users = users,
            UserGroups = userGroups
        };
        
        return messengerConfig;
    }

    /// <summary>
    /// Returns the ids of channels whose binding reports archive access forbidden for this group,
    /// in SecChannels order. It is called as a plain static method even though it is declared as an
    /// extension.
    /// </summary>
    private static IEnumerable<Guid> GetForbiddenArchiveChannels(this CommonConfig config, UserGroup userGroup)
    {
        var nest = config.ChannelsConfig;
        var bindings = config.ChannelsBindings;

        var forbiddenArchiveChannels = new List<Guid>();

        foreach (var channel in nest.SecChannels)
        {
            if (bindings[channel.Id].IsArchiveForbidden(userGroup))
            {
                forbiddenArchiveChannels.Add(channel.Id);
            }
        }

        return forbiddenArchiveChannels;
    }

    /// <summary>
    /// This is the real-time counterpart of GetForbiddenArchiveChannels with the same walk over
    /// channels and bindings, but it returns a List.
    /// </summary>
    private static List<Guid> GetForbiddenRtChannels(this CommonConfig config, UserGroup userGroup)
    {
        var nest = config.ChannelsConfig;
        var bindings = config.ChannelsBindings;

        var forbiddenRtChannels = new List<Guid>();

        foreach (var channel in nest.SecChannels)
        {
            if (bindings[channel.Id].IsRealTimeForbidden(userGroup))                
                forbiddenRtChannels.Add(channel.Id);
        }

        return forbiddenRtChannels;
    }     
}
