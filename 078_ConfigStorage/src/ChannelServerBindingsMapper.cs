/*
 * Converts a channel's server bindings between the config and the REST settings object, in both
 * directions. Reading returns null when the channel has no bindings and otherwise copies the
 * owner, reserved, replication and video analytics server ids. ModifyConfig applies only the ids
 * that are present, checking each non-empty id against the config's servers before binding it.
 * After all four roles are written, CheckBindings re-reads the stored binding and requires a
 * non-empty owner that differs from each of the other three roles.
 */
using System;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;

class ChannelServerBindingsMapper
{
    /// <summary>
    /// Returns null rather than throwing when TryGetBindings finds nothing, so callers must handle
    /// a channel without bindings.
    /// </summary>
    public RestServerBindingsSettings ToRestServerBindingsSettings(CommonConfig config, Guid channelId)
    {
        var channelsBinding = config.TryGetBindings(channelId);
        if (channelsBinding == null)
            return null;
        var restServerBindingsSettings = new RestServerBindingsSettings
        {
            OwnerServerId = channelsBinding.ServerId,
            ReservedServerId = channelsBinding.ReservedServerId,
            ReplicationServerId = channelsBinding.ReplicationServerId,
            VideoAnalyticsServerId = channelsBinding.VideoAnalyticsServerId,
        };
        return restServerBindingsSettings;
    }

    /// <summary>
    /// A null member in settings leaves that role as it is in config, so a request can change any
    /// subset of the four roles.
    /// </summary>
    public void ModifyConfig(CommonConfig config, Guid channelId, RestServerBindingsSettings settings)
    {
        if (settings.OwnerServerId.HasValue)
        {
            if (!config.HasServer(settings.OwnerServerId.Value))
                throw new RestParsingException($"value of {nameof(settings.OwnerServerId)} is not found in config");

            // The previous owner is saved only when the channel already has a server and the new
            // owner differs from it; rebinding to the same owner saves nothing.
            var oldSecServer = config.GetServerByChannel(channelId);

            if (oldSecServer != null && settings.OwnerServerId.Value != oldSecServer.Id)
            {
                config.SavePreviousServerForChannel(channelId, oldSecServer.Id);
            }
            config.BindChannelToServer(channelId, settings.OwnerServerId.Value);
        }
        if (settings.ReservedServerId.HasValue)
        {
            // Guid.Empty skips the existence check and is passed to the bind call as it is, unlike
            // OwnerServerId, which is always looked up.
            if (settings.ReservedServerId.Value != Guid.Empty && !config.HasServer(settings.ReservedServerId.Value))
                throw new RestParsingException($"value of {nameof(settings.ReservedServerId)} is not found in config");
            config.BindChannelToReservedServer(channelId, settings.ReservedServerId.Value);
        }
        if (settings.ReplicationServerId.HasValue)
        {
            if (settings.ReplicationServerId.Value != Guid.Empty && !config.HasServer(settings.ReplicationServerId.Value))
                throw new RestParsingException($"value of {nameof(settings.ReplicationServerId)} is not found in config");
            config.BindChannelToReplicationServer(channelId, settings.ReplicationServerId.Value);
        }
        if (settings.VideoAnalyticsServerId.HasValue)
        {
            if (settings.VideoAnalyticsServerId.Value != Guid.Empty && !config.HasServer(settings.VideoAnalyticsServerId.Value))
                throw new RestParsingException($"value of {nameof(settings.VideoAnalyticsServerId)} is not found in config");
            config.BindChannelToVideoAnalyticsServer(channelId, settings.VideoAnalyticsServerId.Value);
        }
        // Validation runs on the binding as stored after every update, so it checks new values
        // against existing ones too: a request that sets only ReservedServerId to the current
        // owner's id fails here.
        var channelsBinding = config.ChannelsBindings[channelId];
        CheckBindings(channelsBinding, settings);
    }

    /// <summary>
    /// The owner check comes first, so an empty reserved, replication or video analytics id can
    /// never match the owner and pass as a clash.
    /// </summary>
    private void CheckBindings(ChannelBindings channelsBinding, RestServerBindingsSettings settings)
    {
        if (channelsBinding == null)
            throw new ArgumentNullException(nameof(channelsBinding));
        if (channelsBinding.ServerId == Guid.Empty)
            throw new RestParsingException($"value of {nameof(settings.OwnerServerId)} is empty");
        if (channelsBinding.ServerId == channelsBinding.ReservedServerId)
            throw new RestParsingException($"value of {nameof(settings.OwnerServerId)} can not be equal to value of {nameof(settings.ReservedServerId)}");
        if (channelsBinding.ServerId == channelsBinding.ReplicationServerId)
            throw new RestParsingException($"value of {nameof(settings.OwnerServerId)} can not be equal to value of {nameof(settings.ReplicationServerId)}");
        if (channelsBinding.ServerId == channelsBinding.VideoAnalyticsServerId)
            throw new RestParsingException($"value of {nameof(settings.OwnerServerId)} can not be equal to value of {nameof(settings.VideoAnalyticsServerId)}");
    }
}
