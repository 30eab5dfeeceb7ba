using Gardalor.RealTimeFrameProviding;

// The PSIA device client that ForwardArchiveStream.cs (the LTV PSIA recorders' archive) and ArchiveFragmentProvider.3.cs
// name, whose search pages by the position element that its vendor's sister searchers (PositionSearchTrack.cs,
// ArchiveSearchHelper.cs, the built VideoMotionArchiveSearch) spell "searchResultPostion"; the rest (paths, times, paging)
// is the built PsiaDeviceClient's.
/// <summary>
/// PSIA archive search client whose requests carry the result position as "searchResultPostion".
/// </summary>
public class SearchResultPositionProvider : PsiaDeviceClient
{
    public SearchResultPositionProvider(ConnectionParameters conParams) : base(conParams, null)
    {
    }

    protected override string SearchResultPositionElement => "searchResultPostion";
}
