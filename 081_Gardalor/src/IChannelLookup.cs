/*
 * Declares channel lookup by identifier or index, user authorization by login and password,
 * per-user access checks that depend on archive mode, stream-format queries, and validity checks.
 */
using Gardalor;
using Gardalor.Config;
using System;

internal interface IChannelLookup
{
    IChannelDescription FindChannel(Guid channelId);

    IChannelDescription FindChannel(int channelIndex);

    User TryGetAuthorizedUser(string login, string password);

    bool IsChannelForbidden(User user, Guid channelId, bool isArchiveMode);

    VideoStreamFormats GetChannelVideoStreamFormat(IChannelDescription channelDescription, StreamTypes streamType);

    bool TryGetChannel(IChannelRequest request, out IChannelDescription channelDescription);

    bool IsChannelValid(int channelIndex);

    bool IsChannelValid(Guid channelId);
}
