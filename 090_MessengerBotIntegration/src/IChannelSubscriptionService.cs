/*
 * Declares a service that asynchronously enables or disables a channel by its identifier.
 */
using System;
using System.Threading.Tasks;
using Gardalor;

internal interface IChannelSubscriptionService : IService
{
    Task EnableChannelAsync(Guid channelId);
    Task DisableChannelAsync(Guid channelId);
}
