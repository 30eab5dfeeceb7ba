/*
 * Returns an IReplicationArchiveHost either by integer index or with no argument through
 * GetCurrentItem.
 */
using Gardalor;

public interface IItemProvider : IService
{
    IReplicationArchiveHost GetItem(int index);
    IReplicationArchiveHost GetCurrentItem();
}
