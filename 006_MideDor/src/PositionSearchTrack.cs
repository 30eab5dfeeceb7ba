/*
 * Archive searcher that only supplies a fixed SearchResultPosition key string and inherits all
 * search behaviour from the base searcher.
 */
using PsiaArchiveSearcher = ArchiveSearcher;

public class PositionSearchTrack : PsiaArchiveSearcher
{
    protected override string SearchResultPosition
    {
        get { return "searchResultPostion"; }
    }

    public PositionSearchTrack(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, string trackId) : base(conParams, trackId)
    {
    }
}
