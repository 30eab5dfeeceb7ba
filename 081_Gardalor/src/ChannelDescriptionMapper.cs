/*
 * Builds REST channel descriptions from a CommonConfig for a given channel id. Both public methods
 * look up the SecChannel, throw RestUnknownException when it is missing, find the SecObject that
 * contains the channel, and fill a RestChannelDescription. The full form hands the connection,
 * archive and analyze sections to the three injected converters. The short form keeps only
 * identity, disabled state, server bindings and parent id. Server bindings come from a private
 * helper that returns null when the config holds no bindings for the channel.
 */
using System;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;

public class ChannelDescriptionMapper
{
    /// <summary>
    /// The three converters are set once in the constructor and are used only by the full
    /// description, each turning one section of a SecChannel into its REST shape.
    /// </summary>
    private readonly ChannelSettingsMapper _channelSettingsProvider;
    private readonly ArchiveSettingsConverter _archiveSettingsProvider;
    private readonly AnalyzeSettingsConverter _analyzeSettingsProvider;

    public ChannelDescriptionMapper(ChannelSettingsMapper channelSettingsProvider, ArchiveSettingsConverter archiveSettingsProvider, AnalyzeSettingsConverter analyzeSettingsProvider)
    {
        _analyzeSettingsProvider = analyzeSettingsProvider;
        _archiveSettingsProvider = archiveSettingsProvider;
        _channelSettingsProvider = channelSettingsProvider;
    }

    /// <summary>
    /// An unknown channel id throws RestUnknownException. Bindings are read here with
    /// TryGetBindings, and a channel without bindings gets no server bindings settings.
    /// </summary>
    public Gardalor.ClientServer.Rest.Channels.JsonObjects.RestChannelDescription ToRestChannelDescription(CommonConfig config, Guid channelId)
    {
        SecChannel secChannel = config.ChannelsConfig.GetChannel(channelId);
        if (secChannel == null)
        {
            throw new RestUnknownException(String.Format("channel ({0}) is not found in config", channelId));
        }
        ChannelBindings channelBindings = config.TryGetBindings(channelId);
        // parentObject.Id is read without a null check, so the channel is expected to sit under some
        // SecObject.
        SecObject parentObject = config.ChannelsConfig.RootSecObject.FindSecObjectContainingChannelId(secChannel.Id);
        // The analyze section also gets the bindings read above, so it is built with null bindings
        // when the channel has none.
        return new Gardalor.ClientServer.Rest.Channels.JsonObjects.RestChannelDescription
            {
                Id = secChannel.Id,
                Disabled = secChannel.IsDisabled,
                Name = secChannel.Name,
                Description = secChannel.Description,
                ConnectionSettings = _channelSettingsProvider.ToRestConnectionSettings(secChannel),
                ServerBindingsSettings = ToRestServerBindingsSettings(config, channelId),
                ArchiveSettings = _archiveSettingsProvider.ToRestArchiveSettings(secChannel),
                AnalyzeSettings = _analyzeSettingsProvider.ToRestAnalyzeSettings(secChannel, channelBindings),
                ParentSecObjectId = parentObject.Id
            };
    }

    /// <summary>
    /// Performs the same lookup and unknown-id check as the full form but skips the three
    /// converters. Description, connection, archive and analyze settings are left unset in the
    /// result.
    /// </summary>
    public Gardalor.ClientServer.Rest.Channels.JsonObjects.RestChannelDescription ToShortRestChannelDescription(CommonConfig config, Guid channelId)
    {
        SecChannel secChannel = config.ChannelsConfig.GetChannel(channelId);
        if (secChannel == null)
        {
            throw new RestUnknownException(String.Format("channel ({0}) is not found in config", channelId));
        }
        SecObject parentObject = config.ChannelsConfig.RootSecObject.FindSecObjectContainingChannelId(secChannel.Id);
        return new Gardalor.ClientServer.Rest.Channels.JsonObjects.RestChannelDescription
        {
            Id = secChannel.Id,
            Disabled = secChannel.IsDisabled,
            Name = secChannel.Name,
            ServerBindingsSettings = ToRestServerBindingsSettings(config, channelId),
            ParentSecObjectId = parentObject.Id
        };
    }

    /// <summary>
    /// Reads the bindings again for the given id. No bindings gives null rather than an empty
    /// object, so callers can tell an unbound channel from one bound to empty ids.
    /// </summary>
    private Gardalor.ClientServer.Rest.Channels.JsonObjects.RestServerBindingsSettings ToRestServerBindingsSettings(CommonConfig config, Guid channelId)
    {
        ChannelBindings bindings = config.TryGetBindings(channelId);
        if (bindings == null)
        {
            return null;
        }
        return new Gardalor.ClientServer.Rest.Channels.JsonObjects.RestServerBindingsSettings
            {
                OwnerServerId = bindings.ServerId,
                ReservedServerId = bindings.ReservedServerId,
                ReplicationServerId = bindings.ReplicationServerId,
                VideoAnalyticsServerId = bindings.VideoAnalyticsServerId
            };
    }
}
