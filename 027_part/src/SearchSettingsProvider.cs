/*
 * Supplies search settings: a time display format and the grouping of indexer-enabled channels by
 * the server they are bound to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Config;

internal class SearchSettingsProvider : ISearchSettings
{
	private readonly IChannelsConfigReader _channelsConfigReader;

	public string TimeFormat()
	{
		if (!FeatureFlags.ShowMilliseconds)
		{
			// "T" is the .NET long-time pattern of the current culture. With the flag on, a fixed
			// 24-hour format with milliseconds is used instead.
			return "T";
		}
		return "HH:mm:ss.fff";
	}

	public Dictionary<Guid, List<Guid>> ChannelsByServer()
	{
		// Rebuilt from the config readers on every call, so later config changes are picked up.
		return BuildChannelsByServer();
	}

	public SearchSettingsProvider(IChannelsConfigReader channelsConfigReader)
	{
		_channelsConfigReader = channelsConfigReader;
	}

	private Dictionary<Guid, List<Guid>> BuildChannelsByServer()
	{
		IEnumerable<ChannelFullConfig> allConfigs = _channelsConfigReader.GetAllConfigs();
		List<Guid> indexableSecChannels = _channelsConfigReader.SecChannels.Where((SecChannel secChannel) => secChannel.IsIndexatorEnabled).Select((SecChannel secChannel) => secChannel.Id).ToList();
		Dictionary<Guid, List<Guid>> dictionary = new Dictionary<Guid, List<Guid>>();
		foreach (ChannelFullConfig item in allConfigs)
		{
			ChannelBindings bindings = item.Bindings;
			Guid id = item.ChDef.Id;
			// Only channels listed with the indexer enabled are included, and servers with no such
			// channel get no key. A channel id that appears in two configs is added twice.
			if (indexableSecChannels.Contains(id))
			{
				if (!dictionary.ContainsKey(bindings.ServerId))
				{
					dictionary.Add(bindings.ServerId, new List<Guid>());
				}
				dictionary[bindings.ServerId].Add(id);
			}
		}
		return dictionary;
	}
}
