/*
 * Fixes the analyst module id for the shared channel analyst resource and adds no behavior of its
 * own.
 */
using System;

namespace ConfigStorage.Rest.Configure
{
    internal class ChannelAnalystResourceOne : ChannelAnalystResourceBase
    {
        public ChannelAnalystResourceOne(Guid channelId) : base(channelId, new Guid("F5F3730A-715B-402D-A660-EAAE2832A613"))
        {
        }
    }
}
