/*
 * Looks up channel descriptions by id, by index or from RTSP request parameters. It also
 * authorizes users by login and password, answers whether a channel is forbidden or accessible,
 * and gives a channel's video format for a stream type.
 */
using System;
using Gardalor;
using Gardalor.Config;

internal interface IChannelRepository
{
  IChannelDescription FindChannelDescription(Guid channelId);

  IChannelDescription FindChannelDescription(int channelIndex);

  User TryGetAuthorizedUser(string login, string password);

  bool IsChannelForbidden(User user, Guid channelId, bool isArchiveMode);

  VideoStreamFormats GetChannelVideoStreamFormat(IChannelDescription channelDescription, StreamTypes streamType);

  bool TryFindChannel(RtspRequestParams requestParams, out IChannelDescription channelDescription);

  bool IsChannelAccessible(int channelIndex);

  bool IsChannelAccessible(Guid channelId);
}
