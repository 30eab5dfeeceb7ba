/*
 * Exposes channel configuration and access rights over a channels config reader and an
 * authorizator. Channels are looked up by Guid or by position, credentials are checked, real-time
 * or archive rights are tested, and configured stream formats are reported. Lookups give null for
 * unknown channels, and IsChannelUsable turns a null or disabled result into false with a log
 * entry. The MJPEG flag is fixed at construction.
 */
using Gardalor;
using Gardalor.Config;
using System;
using Common;
using Gardalor.ClientServer;
using System.Linq;
using Gardalor.Interfaces;

internal partial class ChannelAccessProvider : IChannelRepository
{
    public bool IsMjpegAllowed { get { return isMjpegAllowed; } }
    public bool IsConfigLoaded { get { return ArchiveFlags._h89EgTYFY7nWU8roPg7VLGBcBOI(); } }

    private readonly bool isMjpegAllowed;
    private readonly IAuthorizator _authorizator;
    private readonly IChannelsConfigReader _channelsConfigReader;

    public ChannelAccessProvider(
        bool isMjpegAllowed,            
        IAuthorizator authorizator,
        IChannelsConfigReader channelsConfigReader
        )
    {                        
        this.isMjpegAllowed = isMjpegAllowed;
        _authorizator = authorizator;
        _channelsConfigReader = channelsConfigReader;

    }

    public IChannelDescription FindChannelDescription(Guid guid)
    {
        // The null-conditional makes an unknown Guid yield null instead of throwing.
        return _channelsConfigReader.FindChannelConfig(guid)?.ChDef;
    }

    public IChannelDescription FindChannelDescription(int channelNum)
    {
        // The number is a zero-based position in SecChannels, so a negative or out-of-range value,
        // such as 5 with three channels, yields null.
        SecChannel ch = _channelsConfigReader.SecChannels.ElementAtOrDefault(channelNum);                        
        return ch;
    }

    public User TryGetAuthorizedUser(string login, string password)
    {
        // Credentials checked here are always marked as a non-external user.
        AuthInfo autorizeInfo = new AuthInfo()
        {
            UserName = login,
            Password = password,
            IsExternalUser = false
        };

        User res = _authorizator.TryGetAuthenticatedUser(autorizeInfo);
        return res;
    }

    public bool IsChannelForbidden(User user, Guid channelId, bool isArchiveMode)
    {
        bool res = false;

        SecChannel channelById = _channelsConfigReader.FindChannelConfig(channelId);
        // An unknown channel counts as forbidden whatever the user's rights.
        if (channelById == null)
        {
            return true;
        }

        // Live requests are checked against the real-time grant and archive requests against the
        // archive grant, and the result is the negation of that grant.
        if (!isArchiveMode)
        {
            res = !_authorizator.IsGrantedRtForUser(user, channelId);
        }
        else
        {
            res = !_authorizator.IsGrantedArchiveForUser(user, channelId);
        }

        return res;
    }

    public VideoStreamFormats GetChannelVideoStreamFormat(IChannelDescription channelDescription, StreamTypes streamType)
    {
        VideoStreamFormats badFormat = VideoStreamFormats.NullableOld;

        // Only SecChannel descriptions carry stream settings, so any other description, or null,
        // yields NullableOld.
        SecChannel secChannel = channelDescription as SecChannel;
        if (secChannel == null)
        {
            return badFormat;
        }

        badFormat = secChannel.StreamsSettings[streamType].Parameters.StreamFormat;
        return badFormat;
    }

    // находит исходный канал по номеру или ИД канала.
    public bool TryFindChannel(RtspRequestParams query, out IChannelDescription res)
    {
        // A channel number takes precedence over the Guid when both are present, and res is
        // assigned even when the method returns false, so callers may receive a disabled channel.
        res = query.ChannelNum.HasValue ? FindChannelDescription(query.ChannelNum.Value) : FindChannelDescription(query.ChannelId);

        return IsChannelUsable(res);
    }

    public bool IsChannelAccessible(int channelNum)
    {
      
       var res = FindChannelDescription(channelNum);
       return IsChannelUsable(res);
    }

    public bool IsChannelAccessible(Guid channelId)
    {
       var res = FindChannelDescription(channelId);
       return IsChannelUsable(res);
    }

    private bool IsChannelUsable(IChannelDescription channel)
    {
        if(channel == null)
        {
        Logger._Qz2bV0yH1RKAHhAuM93KEqedssr("Incorrect channelid.");
            return false;
        }

        if (channel.IsDisabled)
        {
            Logger._Qz2bV0yH1RKAHhAuM93KEqedssr("Channel is disabled.");
            return false;
        }

        // When this flag is true the channel is rejected without a log entry.
        if(_gR1uOOs4lK3zJ4yCH2vrcc0kxaD)
        {                
            return false;
        }

        return true;
    }

}
