/*
 * Keeps StreamDescription items per channel Guid, adding and removing them and listing them as a
 * read-only collection.
 */
using System;
using System.Collections.ObjectModel;

internal interface IChannelItemRegistry
{
    void AddItem(Guid channelId, StreamDescription item);
    void RemoveItem(Guid channelId, StreamDescription item);
    ReadOnlyCollection<StreamDescription> GetItems(Guid channelId);
}
