/*
 * Declares a per-channel archive with a Start and Stop lifecycle. It takes media chunks through
 * Attach, answers slot queries per channel, opens readers over StreamDescription items, lists
 * entries, refreshes description files and reports I/O stats.
 */
using System;
using System.Collections.Generic;
using Gardalor.NewArchive;

internal interface IChannelArchive
{
    void Attach(MediaChunk chunk);
    bool HasSlot(Guid channelId, int slot);
    IMediaReader<StreamDescription> OpenReader(StreamDescription item, bool flag);
    void Start();
    void Stop();
    IEnumerable<ArchiveDescriptionInfo> GetAllEntries();
    void UpdateDescriptionsFiles();
    ArchiveIoStats GetState();
}
