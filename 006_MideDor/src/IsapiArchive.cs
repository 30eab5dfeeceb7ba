/*
 * Adapts the PSIA archive classes to ISAPI paths. The search always sends a fixed motion-metadata
 * request. The frame provider picks a playback speed and builds sessions from the archive
 * channel's stream path. PlaybackStream swaps in the input-proxy client, and ArchiveFragmentFinder
 * resolves a channel's archive track before searching it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

internal class IsapiArchiveSearch : PsiaArchiveSearch
{
    /// <summary>
    /// Fixed request body that caps results at 40 and asks for VideoMotion metadata.
    /// </summary>
    private readonly XElement searchDescription = new XElement("CMSearchDescription",
        new XElement("maxResults", 40),
        new XElement("metadataList",
            new XElement("metadataDescriptor", "//metadata.psia.org/VideoMotion")));

    public IsapiArchiveSearch(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    protected override Version LocalTimeVersionThreshold
    {
        get { return new Version("5.1"); }
    }

    protected override string BasePath
    {
        get { return "/ISAPI"; }
    }

    public override List<ArchiveFragment> SearchArchiveFragments(string trackId, DateTime from, DateTime to, XElement searchRequest = null)
    {
        // The caller's searchRequest is ignored and the fixed description is sent instead.
        return base.SearchArchiveFragments(trackId, from, to, searchDescription);
    }
}

internal class IsapiArchiveFrameProvider : PsiaArchiveFrameProvider
{
    public IsapiArchiveFrameProvider(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
        : base(conParams, archiveSubParams)
    {
    }

    protected override string GetSpeedParameter()
    {
        // Matches the requested speed against the supported list with a 0.001 tolerance and
        // formats the match with three decimals in en-US, so a matched speed of 2 is sent as 2.000
        // with a dot separator; any unlisted speed falls back to 1.000.
        for (int i = 0; i < PlaybackSpeeds.Length; i++)
        {
            if (Math.Abs(ArchiveSubParams.Speed - PlaybackSpeeds[i]) < 0.001)
            {
                return PlaybackSpeeds[i].ToString("F3", CultureInfo.GetCultureInfo("en-US"));
            }
        }
        return "1.000";
    }

    protected override PsiaClient CreateClient()
    {
        return new IsapiSourceBase(conParams);
    }

    protected override PsiaArchiveSearch CreateArchiveSearch()
    {
        return new IsapiArchiveSearch(conParams);
    }

    protected override string BuildPlaybackUri()
    {
        return archiveChannel.StreamPath;
    }

    protected override FragmentSource CreateFragmentSource(StreamRequest request)
    {
        return new ArchiveSession(request, sessionClient, sessionParameters, frameHandler, errorHandler, (string)null, (ArchiveTrackSink)null);
    }
}

internal class PlaybackStream : IsapiArchiveFrameProvider
{
    public PlaybackStream(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
        : base(conParams, archiveSubParams)
    {
    }

    /// <summary>
    /// Uses the input-proxy service, whose GetChannels override builds the proxy channel list,
    /// instead of the plain ISAPI client.
    /// </summary>
    protected override PsiaClient CreateClient()
    {
        return new InputProxyService(ConParams);
    }
}

internal class ArchiveFragmentFinder : ArchiveProviderBase
{
    private readonly IsapiArchiveSearch archiveSearch;
    private readonly IsapiSourceBase connection;

    /// <summary>
    /// Either helper may be passed in to share it; a null one is replaced by a new instance for the
    /// same connection.
    /// </summary>
    public ArchiveFragmentFinder(ConnectionParameters conParams, IsapiArchiveSearch archiveHelper = null, IsapiSourceBase connectionHelper = null)
        : base(conParams)
    {
        archiveSearch = archiveHelper ?? new IsapiArchiveSearch(conParams);
        connection = connectionHelper ?? new IsapiSourceBase(ConParams);
    }

    public override List<ArchiveFragment> GetArchiveFragments(DateTime from, DateTime to)
    {
        // Channel number 0 is treated as channel 1 when looking up the archive track.
        ArchiveTrack track = connection.GetArchiveChannel(ConParams.ChannelNum == 0 ? 1 : ConParams.ChannelNum);
        return archiveSearch.SearchArchiveFragments(track.Id, from, to, null);
    }
}
