/*
 * Finds channel descriptions by id or number, checks login credentials, and tells whether a user
 * is barred from a channel.
 */
using System;
using Gardalor;
using Gardalor.Config;

internal interface IChannelAccessProvider
{
    IChannelDescription GetChannelDescription(Guid channelId);
    IChannelDescription GetChannelDescription(int channelNum);

    User TryGetAuthorizedUser(string login, string password);

    bool IsChannelForbidden(User user, Guid channelId, bool isArchiveMode);
}
