/*
 * Builds a map from server id to the ids of channels that have the indexator enabled. The map is
 * recomputed from the channel config reader on each read of IndexatorChannelMap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Config;

public class IndexatorChannelResolver : AnalysisContext
{
	private readonly IChannelsConfigReader _channelsConfigReader;

	/// <summary>
	/// "T" is the standard long-time pattern; the fixed milliseconds format is used when the slider
	/// shows UTC time.
	/// </summary>
	public string TimeFormat => AppSettings.UtcPlaySliderTime ? "HH:mm:ss.fff" : "T";

	public Dictionary<Guid, List<Guid>> IndexatorChannelMap => GetCrossCameraTrackingCurrentChannelDataPathCategories();

	public IndexatorChannelResolver(IChannelsConfigReader channelsConfigReader)
	{
		_channelsConfigReader = channelsConfigReader;
	}

	private Dictionary<Guid, List<Guid>> GetCrossCameraTrackingCurrentChannelDataPathCategories()
	{
		IEnumerable<ChannelFullConfig> chConfigs = _channelsConfigReader.GetAllConfigs();
		var allowedChannels = _channelsConfigReader.SecChannels
			.Where(secChannel => secChannel.IsIndexatorEnabled)
			.Select(secChannel => secChannel.Id).ToList();

		var categories = new Dictionary<Guid, List<Guid>>();
		foreach (var chConfig in chConfigs)
		{
			ChannelBindings chBindings = chConfig.Bindings;
			Guid chId = chConfig.ChDef.Id;

			// Channels that are not in the enabled security-channel list are skipped.
			if (!allowedChannels.Contains(chId))
				continue;

			// Channels are grouped by the server their bindings point to; a server list is created
			// on its first channel.
			if (!categories.ContainsKey(chBindings.ServerId))
				categories.Add(chBindings.ServerId, new List<Guid>());
			categories[chBindings.ServerId].Add(chId);
		}

		return categories;
	}
}
