/*
 * Contract for looking up channels by Guid or index, checking a login and password to get a user,
 * and testing whether a user may use a channel in a given mode.
 */
using System;

internal interface IAccessControl
{
    Gardalor.IChannelDescription GetChannel(Guid channelId);
    Gardalor.IChannelDescription GetChannel(int index);
    Gardalor.Config.User TryGetAuthorizedUser(string login, string password);
    bool IsChannelForbidden(Gardalor.Config.User user, Guid channelId, bool isArchiveMode);
}
