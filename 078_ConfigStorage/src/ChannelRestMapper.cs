/*
 * Translates channels between the configuration model and REST objects in both directions. The
 * three To methods look a channel up by id, throw when it is absent, and copy progressively fewer
 * fields: a full description with connection, archive and analyze settings; a description with
 * only identity, server bindings and parent; or just id and name. ModifyConfig goes the other way:
 * it creates the channel when the config lacks that id, then applies each supplied part through
 * the helper mappers. The helpers are built once per instance, and the analyze mapper receives a
 * BindingsState created in the constructor.
 */
using System;
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Rest.Exceptions;


class ChannelRestMapper
{
    private readonly AnalyzeSettingsMapper analyzeSettingsMapper;
    private readonly ArchiveSettingsModifier archiveSettingsModifier;
    private readonly RestConnectionSettingsApplier restConnectionSettingsApplier;
    private readonly ChannelServerBindingsMapper channelServerBindingsMapper = new ChannelServerBindingsMapper();

    public ChannelRestMapper(ArchiveSupportChecker archiveSupportChecker)
    {
        // A new BindingsState is created for each ChannelRestMapper and handed only to the analyze
        // settings mapper.
        BindingsState bindingsState = new BindingsState();
        analyzeSettingsMapper = new AnalyzeSettingsMapper(bindingsState);
        // The archive and connection helpers share the same support checker passed in by the
        // caller.
        archiveSettingsModifier = new ArchiveSettingsModifier(archiveSupportChecker);
        restConnectionSettingsApplier = new RestConnectionSettingsApplier(archiveSupportChecker);
    }

    public RestChannelDescription ToRestChannel(CommonConfig config, Guid channelId)
    {
        SecChannel channel = config.ChannelsConfig.GetChannel(channelId);
        if (channel == null)
        {
            throw new RestUnknownException(string.Format("channel ({0}) is not found in config", channelId));
        }

        // The TryGetBindings result is passed unchecked to the analyze mapper, which receives
        // whatever lookup returns.
        ChannelBindings bindings = config.TryGetBindings(channelId);
        // Relies on the channel being contained in a SecObject reachable from the root, since
        // parent.Id is read directly.
        SecObject parent = config.ChannelsConfig.RootSecObject.FindSecObjectContainingChannelId(channel.Id);
        RestChannelDescription result = new RestChannelDescription
        {
            Id = channel.Id,
            Disabled = channel.IsDisabled,
            Name = channel.Name,
            ServerBindingsSettings = channelServerBindingsMapper.ToRestServerBindingsSettings(config, channelId),
            ParentSecObjectId = parent.Id,
            Description = channel.Description,
            ConnectionSettings = restConnectionSettingsApplier.ToRestConnectionSettings(channel),
            ArchiveSettings = archiveSettingsModifier.ToRestArchiveSettings(channel),
            AnalyzeSettings = analyzeSettingsMapper.ToRestAnalyzeSettings(channel, bindings)
        };
        return result;
    }

    /// <summary>
    /// Same lookup as ToRestChannel, but leaves description and connection, archive and analyze
    /// settings unset on the result.
    /// </summary>
    public RestChannelDescription ToRestChannelDescription(CommonConfig config, Guid channelId)
    {
        SecChannel channel = config.ChannelsConfig.GetChannel(channelId);
        if (channel == null)
        {
            throw new RestUnknownException(string.Format("channel ({0}) is not found in config", channelId));
        }
        SecObject parent = config.ChannelsConfig.RootSecObject
            .FindSecObjectContainingChannelId(channel.Id);
        RestChannelDescription result = new RestChannelDescription
        {
            Id = channel.Id,
            Disabled = channel.IsDisabled,
            Name = channel.Name,
            ServerBindingsSettings = channelServerBindingsMapper.ToRestServerBindingsSettings(config, channelId),
            ParentSecObjectId = parent.Id
        };
        return result;
    }

    /// <summary>
    /// Needs no bindings or parent lookup, so only the channel's own id and name are read.
    /// </summary>
    public RestChannelBriefDescription ToRestChannelBriefDescription(CommonConfig config, Guid channelId)
    {
        SecChannel channel = config.ChannelsConfig.GetChannel(channelId);
        if (channel == null)
        {
            throw new RestUnknownException(string.Format("channel ({0}) is not found in config", channelId));
        }

        RestChannelBriefDescription result = new RestChannelBriefDescription
        {
            Id = channel.Id,
            Name = channel.Name
        };
        return result;
    }

    /// <summary>
    /// Applies a partial update: a null Disabled, null or empty Name and Description, and null
    /// ServerBindingsSettings or ParentSecObjectId leave current values alone. The connection,
    /// archive and analyze steps always run, with empty objects substituted for missing ones.
    /// </summary>
    public void ModifyConfig(CommonConfig config, RestChannelDescription restChannel)
    {
        Guid channelId = restChannel.Id;
        if (channelId == Guid.Empty)
        {
            throw new RestParsingException(string.Format("value of {0} is empty", "channelId"));
        }

        // A missing channel is created and added to the config first, so the field updates below
        // apply to it as well, including a Name that replaces the generated one.
        SecChannel channel = config.ChannelsConfig.GetChannel(channelId) ?? CreateSecChannel(config, restChannel);

        // Fetched after any creation, so a new channel is looked up under its own id too.
        ChannelBindings bindings = config.TryGetBindings(channelId);

        channel.Id = channelId;

        if (restChannel.Disabled.HasValue)
        {
            channel.IsDisabled = restChannel.Disabled.Value;
        }

        // Because empty means keep, a name cannot be cleared through this method.
        if (!string.IsNullOrEmpty(restChannel.Name))
        {
            channel.Name = restChannel.Name;
        }

        if (restChannel.ServerBindingsSettings != null)
        {
            channelServerBindingsMapper.ModifyConfig(config, channelId, restChannel.ServerBindingsSettings);
        }

        // For a channel just created under the requested parent, the move check finds the same
        // SecObject and changes nothing.
        ModifyOwnerSecObject(config, channel, restChannel);

        if (!string.IsNullOrEmpty(restChannel.Description))
        {
            channel.Description = restChannel.Description;
        }

        // The substitution mutates the caller's restChannel object as well as feeding the applier.
        if (restChannel.ConnectionSettings == null)
        {
            restChannel.ConnectionSettings = new RestConnectionSettings();
        }

        restConnectionSettingsApplier.ModifySecChannel(channel, restChannel.ConnectionSettings);

        if (restChannel.ArchiveSettings == null)
        {
            restChannel.ArchiveSettings = new RestArchiveSettings();
        }

        // The flag depends on StreamsSettings of the connection settings now in effect and is
        // shared by the archive and analyze steps.
        bool addSourcesToArchiveWritersConf = restChannel.ConnectionSettings.StreamsSettings != null;
        archiveSettingsModifier.ModifySecChannel(channel, restChannel.ArchiveSettings, addSourcesToArchiveWritersConf);

        if (restChannel.AnalyzeSettings == null)
        {
            restChannel.AnalyzeSettings = new RestAnalyzeSettings();
        }

        if (restChannel.AnalyzeSettings != null)
        {
            analyzeSettingsMapper.ModifySecChannel(channel, bindings, restChannel.AnalyzeSettings, addSourcesToArchiveWritersConf);
        }

    }

    /// <summary>
    /// Id, ConnectionSettings and its ModelId must all be present; ModelId becomes the channel's
    /// DevTypeId.
    /// </summary>
    private SecChannel CreateSecChannel(CommonConfig config, RestChannelDescription restChannel)
    {
        if (restChannel.Id == Guid.Empty)
        {
            throw new RestParsingException(string.Format("value of {0} is empty", "Id"));
        }

        if (restChannel.ConnectionSettings == null)
        {
            throw new RestParsingException("value of ConnectionSettings is empty");
        }

        if (restChannel.ConnectionSettings.ModelId == Guid.Empty)
        {
            throw new RestParsingException("value of ConnectionSettings.ModelId is empty");
        }


        SecChannel channel = new SecChannel()
        {
            DevTypeId = restChannel.ConnectionSettings.ModelId,
            Id = restChannel.Id
        };

        ChannelSetupHelper generator = new ChannelSetupHelper(config.ChannelsConfig);
        // The generated name comes from the existing channels config and is kept only if the
        // request carries no Name.
        channel.Name = generator.GenerateChannelName();

        // A null or empty ParentSecObjectId both fall back to the root SecObject.
        Guid parentSecObjectId = restChannel.ParentSecObjectId ?? Guid.Empty;
        if (parentSecObjectId == Guid.Empty)
        {
            parentSecObjectId = config.ChannelsConfig.RootSecObject.Id;
        }

        if (!config.ChannelsConfig.HasSecObject(parentSecObjectId))
        {
            throw new RestParsingException(string.Format("value of {0} ({1}) is incorrect (config doesn't contain this SecObject)", "ParentSecObjectId",
                parentSecObjectId));
        }

        var ourSecObject = config.ChannelsConfig.GetSecObject(parentSecObjectId);

        config.ChannelsConfig.AddChannel(ourSecObject, channel);
        config.NotifyChannelsConfigChanged(null);

        // Default actions are filled only after the channel is in the config and the change
        // notification has been raised.
        generator.FillDefaultActionsForSecChannel(channel);

        return channel;
    }

    /// <summary>
    /// Moves the channel when the request names a parent that differs from the SecObject currently
    /// holding it; an unknown parent id throws.
    /// </summary>
    private void ModifyOwnerSecObject(CommonConfig config, SecChannel secChannel, RestChannelDescription restChannel)
    {
        if (!restChannel.ParentSecObjectId.HasValue)
        {
            return;
        }

        SecObject secObject = config.ChannelsConfig.GetSecObject(restChannel.ParentSecObjectId.Value);
        if (secObject == null)
        {
            throw new RestParsingException(string.Format("field {0} is incorrect (SecObjectId is not found in config)", "ParentSecObjectId"));
        }

        // The current container is found by searching from the root by channel id; a channel not
        // held by any SecObject is rejected.
        var ourSecObject = config.ChannelsConfig.RootSecObject.FindSecObjectContainingChannelId(restChannel.Id);
        if (ourSecObject == null)
        {
            throw new RestParsingException(string.Format("field {0} is incorrect (Unknown error)", "ParentSecObjectId"));
        }

        // Example: a channel held by A with ParentSecObjectId B is removed from A's list and
        // appended to B's; if B equals A, nothing changes.
        if (ourSecObject.Id != secObject.Id)
        {
            ourSecObject.channels.Remove(secChannel);
            secObject.channels.Add(secChannel);
        }
    }
}
