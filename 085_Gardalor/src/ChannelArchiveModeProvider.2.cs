/*
 * Looks up a channel's archive mode in the common configuration and falls back to Hot when the
 * config is null, the channel is not found or anything throws. The config is read once in the
 * constructor and read again whenever the DateBounds check on _lastConfigRefreshTick passes for
 * the 300000 ms (five-minute) interval.
 */
using System;
using Gardalor.Config;
using Gardalor.DataService.Interfaces.Archive;

internal class ChannelArchiveModeProvider : IChannelModeProvider
{
    private Gardalor.Config.CommonConfig _commonConfig;
    private const Gardalor.Config.ChannelArchiveModes DefaultArchiveMode = Gardalor.Config.ChannelArchiveModes.Hot;
    private const int ConfigRefreshIntervalMs = 300000;

    private readonly Gardalor.Config.ICommonConfigReader _commonConfigReader;

    public ChannelArchiveModeProvider(Gardalor.Config.ICommonConfigReader commonConfigReader)
    {
        if (commonConfigReader == null)
        {
            throw new ArgumentNullException("commonConfigReader");
        }

        _commonConfigReader = commonConfigReader;
        _commonConfig = commonConfigReader.GetCommonConfig();
    }


    public Gardalor.Config.ChannelArchiveModes GetChannelArchiveMode(MediaDescription mediaDescription)
    {
        try
        {
            // _lastConfigRefreshTick is passed by reference, so the check can restart the
            // interval. Between rereads, changes to the configuration are not seen.
            if (DateBounds._T5dDxvqyJmmFPnD5spBu8tQ9c7f(ref _lastConfigRefreshTick, ConfigRefreshIntervalMs))
            {
                _commonConfig = _commonConfigReader.GetCommonConfig();
            }

            if (_commonConfig == null)
            {
                return DefaultArchiveMode;
            }

            // A configuration can load without listing every channel, so a lookup miss is normal
            // and also gets the default.
            var secChannel = _commonConfig.ChannelsConfig.GetChannel(mediaDescription._Frazq6Ywo44v2ndFTu3aEUIdwM);

            if (secChannel == null)
            {
                return DefaultArchiveMode;
            }

            return secChannel.ArchiveMode;
        }
        catch (Exception)
        {
            // Every failure, including a throwing reread, yields Hot instead of reaching callers
            // such as FileSizeEstimator.
            return DefaultArchiveMode;
        }
    }

    /// <summary>
    /// This field initializer runs before the constructor body, so the first refresh interval
    /// counts from construction.
    /// </summary>
    private int _lastConfigRefreshTick = Environment.TickCount;
}
