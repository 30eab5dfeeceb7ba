using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Archiving;
using Gardalor.Config;

/// <summary>
/// What every channel's analyser shares for its analysts: the common configuration and the one
/// archive events reader ChannelAnalyserRegistry makes (the analysts' tool set); the configuration's channels are read
/// from the common configuration.
/// </summary>
internal sealed class AnalystToolSet : Gardalor.Analysis.IPluginAnalystToolSet, Gardalor.IPluginsConfigReader
{
	private readonly ICommonConfigReader _commonConfigReader;
	private readonly IArchiveEventsReader _archiveEventsReader;

	public AnalystToolSet(ICommonConfigReader commonConfigReader, IArchiveEventsReader archiveEventsReader)
	{
		if (commonConfigReader == null)
			throw new ArgumentNullException("commonConfigReader");
		if (archiveEventsReader == null)
			throw new ArgumentNullException("archiveEventsReader");

		_commonConfigReader = commonConfigReader;
		_archiveEventsReader = archiveEventsReader;
	}

	public ICommonConfigReader CommonConfigReader
	{
		get { return _commonConfigReader; }
	}

	public IArchiveEventsReader ArchiveEventsReader
	{
		get { return _archiveEventsReader; }
	}

	public Gardalor.IPluginsConfigReader ConfigReader
	{
		get { return this; }
	}

	/// <summary>The server has no image resizer for the analysts (none of them tracks by image).</summary>
	public Gardalor.IImageResizer ImageResizer
	{
		get { return null; }
	}

	public bool ConfigExists
	{
		get { return _commonConfigReader.GetCommonConfig() != null; }
	}

	public SecChannel FindChannel(Guid channelId)
	{
		return _commonConfigReader.GetCommonConfig().ChannelsConfig.GetChannel(channelId);
	}

	/// <summary>A plug-in's settings on a channel, deserialized as the channel's analyser reads its analysts' settings.</summary>
	public Gardalor.PluginSettings GetFullPluginSettingsForChannel(Guid pluginId, Guid channelId)
	{
		var config = _commonConfigReader.GetCommonConfig();
		var channel = config.ChannelsConfig.GetChannel(channelId);
		var settings = new Gardalor.PluginSettings();
		byte[] bytes;
		if (channel != null && channel.AnalystsSettings != null && channel.AnalystsSettings.TryGetValue(pluginId, out bytes) && bytes != null)
			settings.channelSpecificSettings = BinarySerializer.Deserialize3(bytes);
		if (config.PluginSettings.TryGetValue(pluginId, out bytes) && bytes != null)
			settings.generalSettings = BinarySerializer.Deserialize3(bytes);
		return settings;
	}

	public object FindGeneralPluginSettings(Guid pluginId)
	{
		byte[] bytes;
		return _commonConfigReader.GetCommonConfig().PluginSettings.TryGetValue(pluginId, out bytes) && bytes != null ? BinarySerializer.Deserialize3(bytes) : null;
	}

	public Gardalor.ISecObjectDescription RootSecObjectDescription => new Gardalor.ConfigRootDescription(GetChannels());

	public IEnumerable<SecChannel> GetChannels()
	{
		return _commonConfigReader.GetCommonConfig().ChannelsConfig.SecChannels.ToList();
	}

	public Guid GetServerIdByChannel(Guid channelId)
	{
		return _commonConfigReader.GetCommonConfig().GetServerByChannel(channelId).Id;
	}

	public string GetServerName(Guid serverId)
	{
		return _commonConfigReader.GetCommonConfig().GetServer(serverId).Name;
	}

	/// <summary>The server knows one system, its own configuration's.</summary>
	public Guid GetSystemIdByServer(Guid serverId)
	{
		return _commonConfigReader.GetCommonConfig().Id;
	}

	public string GetSystemName(Guid systemId)
	{
		return _commonConfigReader.GetCommonConfig().Name;
	}

	/// <summary>The plans; their pictures' files are in the server's data folder.</summary>
	public IEnumerable<Gardalor.IPlanDescription> GetPlans()
	{
		return _commonConfigReader.GetCommonConfig().Plans.Select(plan => (Gardalor.IPlanDescription)new Gardalor.PlanDescription(plan, AppDataLocator.GetAppDataPath())).ToList();
	}
}
