/*
 * Builds RTSP addresses for video channels. It first checks in the channel config that the channel
 * exists and is enabled, then uses the cached RTSP server port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;

class RtspUrlService: IService
{
    public string GetRtspUrl(string hostname, Guid videoChannelGuid, bool forProtocol)
    {
		if (!IsVideoChannelAvailable(videoChannelGuid))
			throw new ChannelUnavailableException($"The channel '{videoChannelGuid}' doesn't exist or is disabled.");

		int? rtspPort = _serverSettingsReader.GetCachedServerSettings()?.RtspServerSettings?.Port;
		// Falls back to 554 when the settings, the RTSP settings or the port are missing.
		int serverRtspPort = rtspPort ?? 554;

        //результат
        var guidStr = videoChannelGuid.ToString().ToLower();
        var result = $"rtsp://{hostname}:{serverRtspPort}/rtsp?channelid={guidStr}";
        if (forProtocol)
            result += "&mode=archive";
        return result;
    }

	private bool IsVideoChannelAvailable(Guid guid)
	{
		var foundChannels = _channelsConfigReader.SecChannels.Where(c => c.Id == guid);
		var channels = foundChannels as IList<SecChannel> ?? foundChannels.ToList();
		if (!channels.Any())
			return false;

		// When several channels share this id, only the first one is checked.
		var secChannel = channels.First();

		return !secChannel.IsDisabled;
	}

    public RtspUrlService(IChannelsConfigReader channelsConfigReader, IServerSettingsCache serverSettingsReader)
    {
        _channelsConfigReader = channelsConfigReader;
        _serverSettingsReader = serverSettingsReader;
    }

    private readonly IChannelsConfigReader _channelsConfigReader;
    private readonly IServerSettingsCache _serverSettingsReader;
}
