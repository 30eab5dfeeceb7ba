/*
 * Builds an access token that lists the channel's recorded stretches as clock ranges, reduced to
 * at most 100 by ArchiveFragmentFilter.
 */
using System;
using System.Linq;
using Gardalor.Archiving;

class ArchiveAccessTokenSource : IAccessTokenProvider
{
    #region Fields

    readonly IVideoFragmentProvider _videoFragmentProvider;
    readonly Guid _channelId;

    #endregion

    #region Constructors

    public ArchiveAccessTokenSource(Guid channelId, IVideoFragmentProvider videoFragmentProvider)
    {
        _channelId = channelId;
        _videoFragmentProvider = videoFragmentProvider;
    }

    #endregion

    #region Public methods

    public string GetAccessToken()
    {
        // Asks for every fragment between the earliest and latest DateTime, that is, the channel's
        // whole archive.
        var videoFragments = _videoFragmentProvider.GetVideoFragments(_channelId, DateTime.MinValue, DateTime.MaxValue).ToList();

        var ranges = ArchiveFragmentFilter.ReduceFragments(videoFragments)
            .Select(archiveFragment => string.Format(
                "clock={0:yyyyMMddTHHmmssZ}-{1:yyyyMMddTHHmmssZ}",
                archiveFragment.begLink.timestmp,
                archiveFragment.endLink.timestmp));

        // Ranges are joined with semicolons; an empty archive gives an empty string.
        return string.Join(";", ranges);
    }

    #endregion
}
