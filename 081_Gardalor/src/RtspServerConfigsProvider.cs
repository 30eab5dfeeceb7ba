/*
 * Answers the channel-access questions from a channel config reader and an authorizator. Lookups
 * by Guid or by position in SecChannels each build a new SecChannelDescription. Login checks go to
 * the authorizator as a native user. Permission checks pick the archive or real-time grant by
 * mode. The MJPEG flag is fixed at construction.
 */
using System;
using System.Linq;
using Gardalor;
using Gardalor.Config;

internal class RtspServerConfigsProvider : IChannelAccess {
    private readonly bool _isMjpegAllowed;
    private readonly IAuthorizator _authorizator;
    private readonly IChannelsConfigReader _channelsConfigReader;

    public bool IsMjpegAllowed() {
        return _isMjpegAllowed;
    }

    public bool ChannelsLoaded() {
        // Reports only that a channel configuration exists, not that it contains any channels.
        return _channelsConfigReader.ConfigExists;
    }

    /// <summary>
    /// Nothing in the server's RTSP settings turns the check off: every RTSP request is authorized.
    /// </summary>
    public bool SkipAuthorization {
        get { return false; }
    }

    public RtspServerConfigsProvider(
        bool isMjpegAllowed,
        IAuthorizator authorizator, 
        IChannelsConfigReader channelsConfigReader
    ) {
        _isMjpegAllowed = isMjpegAllowed;
        _authorizator = authorizator;
        _channelsConfigReader = channelsConfigReader;
    }

    public IChannelDescription GetChannelDescription(Guid channelId) {
        var channelConfig = _channelsConfigReader.FindChannelConfig(channelId);
        // Returns null when no configuration matches the Guid; otherwise it returns a fresh
        // description on every call.
        return channelConfig == null ? null : new SecChannelDescription(channelConfig.ChDef);
    }

    public IChannelDescription GetChannelDescription(int channelIndex) {
        // ElementAtOrDefault returns null for an out-of-range index instead of throwing; for
        // example, index 5 with three channels gives null.
        var channel = _channelsConfigReader.SecChannels.ElementAtOrDefault(channelIndex);
        return channel != null ? new SecChannelDescription(channel) : null;
    }

    public User TryGetAuthorizedUser(string login, string password) {
        var authInfo = new AuthInfo {
            UserName = login,
            Password = password,
            UserType = UserType.Native,
        };

        // The validator treats a null result here as a failed login and throws.
        return _authorizator.TryGetAuthenticatedUser(authInfo);
    }

    public bool IsChannelForbidden(User user, Guid channelId, bool isArchiveMode) {
        // A channel missing from the configuration counts as forbidden for every user, before any
        // grant is consulted.
        if (_channelsConfigReader.FindChannelConfig(channelId) == null) return true;
        return isArchiveMode
            ? !_authorizator.IsGrantedArchiveForUser(user, channelId)
            : !_authorizator.IsGrantedRtForUser(user, channelId);
    }
}
