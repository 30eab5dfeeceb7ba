/*
 * A service that lists channel ids with their names, indexes and titles, creates new ids and
 * validates names.
 */
using System;
using System.Collections.Generic;
using Gardalor;

public interface IChannelCatalog : IService
{
    IEnumerable<Guid> GetChannelIds();
    string GetChannelName(Guid camId);
    int GetChannelIndex(Guid camId);
    Guid CreateChannelId();

    bool IsValidName(string name);
    bool IsAvailable();
    string GetDefaultName();
    string GetVersion();
    string GetChannelTitle(Guid camId);
}
