using System.Collections.Generic;
using Gardalor.Analysis;
using Gardalor.Archiving.InteractiveSearch;

/// <summary>
/// The interactive search's choice of the example indexes a search compares with (MotionIndexSelector): from the
/// examples the user gave, the indexes that stand for them.
/// </summary>
public interface IIndexator
{
    void SelectMotionIndexes(List<IndexatorPattern> inputPatterns, ref List<MotionObjectIndex> resultIndexes);
}
