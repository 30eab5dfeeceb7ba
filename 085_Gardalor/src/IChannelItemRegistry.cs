using System;
using System.Collections.ObjectModel;

internal interface IChannelItemRegistry
{
    void AddItem(Guid channelId, ChannelItem item);
    void RemoveItem(Guid channelId, ChannelItem item);
    ReadOnlyCollection<ChannelItem> GetItems(Guid channelId);
}
