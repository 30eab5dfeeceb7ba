/*
 * Looks up a channel's archive mode in the common configuration, reloading that configuration once
 * five minutes have elapsed since the last refresh, and falls back to Both whenever the
 * configuration, the channel or the lookup is unavailable.
 */
using System;
using Gardalor.Config;
using MediaDescription = ArchiveMediaDescriptionKey; // the stream's layer key: its channel is the key's UniqueMediaKey

internal class ChannelArchiveModeProvider : IChannelArchiveModeProvider
{
	private const ChannelArchiveModes DefaultArchiveMode = ChannelArchiveModes.Both;

	private CommonConfig _commonConfig;
	private readonly ICommonConfigReader _commonConfigReader;
	private int _lastRefreshTick = Environment.TickCount;

	public ChannelArchiveModeProvider(ICommonConfigReader commonConfigReader)
	{
		if (commonConfigReader == null)
		{
			throw new ArgumentNullException("commonConfigReader");
		}

		_commonConfigReader = commonConfigReader;
		// Loaded at construction so lookups have a configuration before the first refresh interval
		// passes.
		_commonConfig = commonConfigReader.GetCommonConfig();
	}



	public ChannelArchiveModes GetChannelArchiveMode(MediaDescription mediaDescription)
	{
		try
		{
			if (TimeoutChecks.RestartIfElapsed(ref _lastRefreshTick, 5 * 60 * 1000))
			{
				_commonConfig = _commonConfigReader.GetCommonConfig();
			}

			if (_commonConfig == null)
			{
				return DefaultArchiveMode;
			}

			SecChannel secChannel = _commonConfig.ChannelsConfig.GetChannel(mediaDescription.ArchiveKey.UniqueMediaKey);

			if (secChannel == null)
			{
				return DefaultArchiveMode;
			}

			return secChannel.ArchiveMode;
		}
		catch (Exception)
		{
			return DefaultArchiveMode;
		}
	}
}
