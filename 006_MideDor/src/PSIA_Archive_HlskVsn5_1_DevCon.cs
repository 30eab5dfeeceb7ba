/*
 * Sets up archive search and playback streaming under the /ISAPI prefix on top of the PSIA archive
 * classes. VideoMotionArchiveSearch runs searches with a fixed motion-metadata description, and
 * both stream classes create it as their device client; the sub-stream variant turns off playback
 * URI decoding. ArchiveFragmentProvider3 asks IsapiBaseProvider for the archive track endpoint and
 * passes it to that search.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using System.Xml.Linq;
using Gardalor.IpDevices.Storage.Search;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Exceptions;
using MideDor.DevCon.PSIA.Archive;

internal class ArchiveSubStreamProvider : IsapiArchiveStream
{
    public ArchiveSubStreamProvider(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
        : base(conParams, archiveSubParams) { }

    protected override PsiaDeviceClient CreateDeviceClient()
    {
        // Builds the same search client as IsapiArchiveStream but with DecodePlaybackUri set to
        // false.
        return new VideoMotionArchiveSearch(conParams) { DecodePlaybackUri = false };
    }
}

internal class VideoMotionArchiveSearch : PsiaDeviceClient
{
    public VideoMotionArchiveSearch(ConnectionParameters conParams) : base(conParams, null) { }

    /// <summary>
    /// Firmware version reported to the base client as the minimum.
    /// </summary>
    protected override System.Version MinimumFirmwareVersion
    {
        get
        {
            return new System.Version("5.1");
        }
    }

    protected override String PathPrefix { get { return "/ISAPI"; } }

    /// <summary>
    /// Name of the result-position element the base reads from search responses.
    /// </summary>
    protected override String SearchResultPositionElement { get { return "searchResultPostion"; } }

    /// <summary>
    /// Always forwards _searchDescription to the base search, whatever searchDescription the caller
    /// passes.
    /// </summary>
    public override List<PsiaArchiveFragment> SearchArchiveFragments(
        ServiceEndpoint2 endpoint, DateTime start, DateTime end, XElement searchDescription = null)
    {
        return base.SearchArchiveFragments(endpoint, start, end, _searchDescription);
    }

    /// <summary>
    /// Built once per instance; asks for at most 100 results filtered to the VideoMotion metadata
    /// descriptor.
    /// </summary>
    private readonly XElement _searchDescription =
        new XElement("CMSearchDescription",
            new XElement("maxResults", 100),
            new XElement("metadataList",
                new XElement("metadataDescriptor", "//metadata.psia.org/VideoMotion")
            )
        );
}

internal class IsapiArchiveStream : PsiaArchiveStream
{
    public IsapiArchiveStream(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
        : base(conParams, archiveSubParams) { }

    /// <summary>
    /// Returns the matching SpeedSteps entry formatted with three decimals in en-US, so the
    /// separator is always a dot. A step within 0.001 of Speed counts as a match, and a speed that
    /// matches no step falls back to 1.000. For example, a Speed of 2.0004 against a step of 2.0
    /// yields 2.000.
    /// </summary>
    protected override string GetScale()
    {
        for (int i = 0; i < PsiaArchiveStream.SpeedSteps.Length; ++i)
        {
            if (Math.Abs(ArchiveSubParams.Speed - PsiaArchiveStream.SpeedSteps[i]) < 0.001)
            {
                return PsiaArchiveStream.SpeedSteps[i].ToString(
                    "F3", CultureInfo.GetCultureInfo("en-US")
                    );
            }
        }

        return "1.000";
    }

    protected override PsiaChannelProvider CreateStreamInfo()
    {
        return new IsapiBaseProvider(
            conParams, null
            );
    }

    protected override PsiaDeviceClient CreateDeviceClient()
    {
        return new VideoMotionArchiveSearch(conParams);
    }
}

internal class ArchiveFragmentProvider3 : ArchiveProviderBase
{
    /// <summary>
    /// Uses the injected search and provider when given, otherwise builds defaults from the same
    /// connection parameters.
    /// </summary>
    public ArchiveFragmentProvider3(ConnectionParameters conParams,
         VideoMotionArchiveSearch archiveHelper = null,
        IsapiBaseProvider connectionHelper = null
        ) : base(conParams)
    {
        _archiveSearch = archiveHelper ?? new VideoMotionArchiveSearch(conParams);
        _isapiProvider = connectionHelper ?? new IsapiBaseProvider(ConParams, null);
    }

    /// <summary>
    /// Looks up the archive track endpoint on each call, searches it for the range, and copies the
    /// results into a new list of the base fragment type.
    /// </summary>
    public override List<Gardalor.IpDevices.Storage.Archive.ArchiveFragment> GetArchiveFragments(DateTime start, DateTime end)
    {
        ServiceEndpoint2 endpoint = _isapiProvider.GetArchiveTrack();

        List<PsiaArchiveFragment> fragments = _archiveSearch.SearchArchiveFragments(endpoint, start, end);

        return new List<Gardalor.IpDevices.Storage.Archive.ArchiveFragment>(fragments);
    }

    private readonly VideoMotionArchiveSearch _archiveSearch;

    private readonly IsapiBaseProvider _isapiProvider;
}
