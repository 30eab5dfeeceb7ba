/*
 * Fixes the analyst module id for the shared channel analyst resource and adds no behavior of its
 * own.
 */
using System;

namespace ConfigStorage.Rest.Configure
{
    internal class ChannelAnalystResourceTwo : ChannelAnalystResourceBase
    {
        public ChannelAnalystResourceTwo(Guid channelId) : base(channelId, new Guid("35FC4843-AE5F-4954-8C38-B899224ED576"))
        {
        }
    }
}
