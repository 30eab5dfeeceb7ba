/*
 * Hands out an index builder for each channel id and one searcher that takes no channel, and saves
 * or destroys these structures.
 */
using System;
using Analysis.Bricks;

// ReSharper disable once CheckNamespace
internal interface IObjectIndexStructureManager
{
    IQuickIndex GetIndexBuilder(Guid channelID);
    IIndexatingSearcher GetIndexSearcher();
    void SaveStructures();
    void Destroy(Guid channelID);
}
