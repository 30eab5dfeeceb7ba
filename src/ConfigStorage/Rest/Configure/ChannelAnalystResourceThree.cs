/*
 * Fixes the analyst module id for the shared channel analyst resource and adds no behavior of its
 * own.
 */
using System;

namespace ConfigStorage.Rest.Configure
{
    internal class ChannelAnalystResourceThree : ChannelAnalystResourceBase
    {
        public ChannelAnalystResourceThree(Guid channelId) : base(channelId, new Guid("B102C212-4E53-3BA0-83A3-E761274BCBA9"))
        {
        }
    }
}
