/*
 * Holds the parameters of one archive playback request for a channel. The start time and user are
 * fixed at construction, while speed, direction, sound and search type can be changed afterwards.
 */
using System;

using Gardalor.Config;
using Gardalor.NewArchive;

/// <summary>
/// Параметры запроса на воспроизведение архива канала.
/// </summary>
public class ArchiveRequest : ChannelParamsBase
{
    public Guid GetChannelId()
    {
        return ChannelId;
    }

    public DateTime ArchiveStartTime { get; private set; }

    public User CurrentUser { get; private set; }

    public double ArchiveSpeed { get; set; }

    public bool IsForward { get; set; }

    public bool IsSoundOn { get; set; }

    public SearchTypes SearchType { get; set; }

    /// <summary>
    /// The defaults give speed 1, forward playback, no sound and the default SearchTypes value.
    /// </summary>
    public ArchiveRequest(Guid channelId, DateTime archiveStartTime, User currentUser, double archiveSpeed = 1d, bool isForward = true, bool isSoundOn = false, SearchTypes searchType = default(SearchTypes))
    {
        ChannelId = channelId;
        ArchiveStartTime = archiveStartTime;
        CurrentUser = currentUser;
        ArchiveSpeed = archiveSpeed;
        IsForward = isForward;
        IsSoundOn = isSoundOn;
        SearchType = searchType;
    }
}
