/*
 * Gives per-channel index builders, one searcher, saving of structures and per-channel teardown.
 */
using System;

internal interface IIndexManager
{
    IIndexBuffer GetIndexBuilder(Guid channelID);

    IIndexatingSearcher GetIndexSearcher();

    void SaveStructures();

    void Destroy(Guid channelID);
}
