using System.Collections.Generic;
using Gardalor.Archiving.InteractiveSearch;

/// <summary>
/// Chooses the indexes a search compares against from its example patterns.
/// </summary>
public interface IDescriptorFactory
{
    void SelectRepresentativeIndexes(List<IndexatorPattern> allPatterns, ref List<AbstractIndex> groupedPatternIndexes);
}
