/*
 * Declares lookup of channel descriptions by index or Guid, login and password checks that return
 * a user, and per-user channel bans that depend on archive mode.
 */
using System;

using Gardalor;

internal interface IChannelAccessService
{
  Gardalor.IChannelDescription GetChannelDescription(int index);
  Gardalor.IChannelDescription GetChannelDescription(Guid channelId);
  Gardalor.Config.User TryGetAuthorizedUser(string login, string password);
  bool IsChannelForbidden(Gardalor.Config.User user, Guid channelId, bool isArchiveMode);
}
