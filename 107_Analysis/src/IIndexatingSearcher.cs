using System;
using System.Collections.Generic;

/// <summary>
/// Finds the indexes of the objects similar to a query index in the search structures of the given
/// channels.
/// </summary>
public interface IIndexatingSearcher
{
	List<int> FindSimilarObjectsIndexes(AbstractIndex abstractIndex, List<Guid> searchChannels);
}
