using System;
using System.Collections.Generic;
using System.IO;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The plug-in analysts of the channel (SecChannel.AnalyticModules): on the first picture it analyses, the analyser
/// makes one of each registered analyst attached to the channel (PluginFactory.GetDeviceRegistry().CreateAnalyst) and
/// initializes it with the channel's id, the analysts' tool set and its settings (the channel's, SecChannel.AnalystsSettings,
/// and the general ones of the common configuration, each deserialized as the event processors' are; the channel's motion
/// zones, this server's role Local); each then gets
/// every decoded picture with the motion the server's detector found on it (its map and learned background). What an
/// analyst raises becomes an event of the channel (its initiator the analyst's id), so it reaches the channel's event
/// queues: the clients and the analyser's own, which records it in the archive. An analyst that is not registered, or
/// fails to start, is logged and left out; one failing on a picture is logged and keeps getting pictures. A client's
/// command for an analyst (ProcessRequest) goes to the channel's analyst of that id. The analysts are disposed with
/// the analyser.
/// </summary>
internal partial class ChannelAnalyser
{
	private readonly object _analystsSyncRoot = new object();
	private List<VideoAnalyst> _analysts;

	private bool HasAnalysts
	{
		get { return _channelDef != null && _channelDef.AnalyticModules != null && _channelDef.AnalyticModules.Count > 0; }
	}

	private void RunAnalysts(ImageData image, MotionMap motionMap, BackgroundImage background)
	{
		foreach (var analyst in GetAnalysts())
		{
			try
			{
				analyst.ProcessFrame(image, motionMap, background);
			}
			catch (Exception ex)
			{
				ErrorLogger.LogException(ex, string.Format("Channel {0}: analyst {1} failed on a frame", ChannelId, analyst.GetType().GUID));
			}
		}
	}

	private List<VideoAnalyst> GetAnalysts()
	{
		lock (_analystsSyncRoot)
		{
			if (_analysts != null)
				return _analysts;
			_analysts = new List<VideoAnalyst>();
			if (!HasAnalysts)
				return _analysts;
			foreach (var analystId in _channelDef.AnalyticModules)
			{
				var analyst = CreatePluginAnalyst(analystId);
				if (analyst != null)
					_analysts.Add(analyst);
			}
			return _analysts;
		}
	}

	private VideoAnalyst CreatePluginAnalyst(Guid analystId)
	{
		try
		{
			var analyst = PluginFactory.GetDeviceRegistry().CreateAnalyst(analystId);
			if (analyst == null)
			{
				ErrorLogger.LogError(string.Format("Channel {0}: analyst {1} is not registered", ChannelId, analystId));
				return null;
			}
			var initiator = new ExternalEventInitiator(analystId);
			analyst.GenerateEvent = (rawEvent, isAlarm) => GenerateAnalystEvent(rawEvent, initiator);
			analyst.ReplaceMotionDetector = ReplaceMotionDetector;
			analyst.Initialize(ChannelId, _analystToolSet, new PluginEnvironment
			{
				pluginSettings = GetAnalystSettings(analystId),
				channelSettings = new PluginChannelSettings { mdZones = new List<MDZone>(_motionZones) }
			});
			return analyst;
		}
		catch (Exception ex)
		{
			ErrorLogger.LogException(ex, string.Format("Channel {0}: analyst {1} could not be started", ChannelId, analystId));
			return null;
		}
	}

	private PluginSettings GetAnalystSettings(Guid analystId)
	{
		PluginSettings settings;
		settings.channelSpecificSettings = null;
		settings.generalSettings = null;
		byte[] bytes;
		if (_channelDef.AnalystsSettings != null && _channelDef.AnalystsSettings.TryGetValue(analystId, out bytes) && bytes != null)
			settings.channelSpecificSettings = BinarySerializer.Deserialize3(bytes);
		if (_analystToolSet != null && _analystToolSet.CommonConfigReader.GetCommonConfig().PluginSettings.TryGetValue(analystId, out bytes) && bytes != null)
			settings.generalSettings = BinarySerializer.Deserialize3(bytes);
		return settings;
	}

	private void GenerateAnalystEvent(RawEvent rawEvent, EventInitiator initiator)
	{
		if (_serverEventReceiver == null || rawEvent == null)
			return;
		_serverEventReceiver.GenerateEvent(CoreEvent.CreateChannelEvent(ChannelId, rawEvent, initiator, EventCategories.None));
	}

	/// <summary>
	/// A client's command for one of the channel's analysts (ServerHost.ProcessPluginCommand): the analyst's answer;
	/// none when no analyst of that id runs on the channel.
	/// </summary>
	public object ProcessRequest(int clientId, Guid pluginId, object command)
	{
		var analyst = GetAnalysts().Find(a => a.GetType().GUID == pluginId);
		return analyst == null ? null : analyst.ProcessCommand(command);
	}

	private void ReleaseAnalysts()
	{
		List<VideoAnalyst> analysts;
		lock (_analystsSyncRoot)
		{
			analysts = _analysts;
			_analysts = new List<VideoAnalyst>();
		}
		if (analysts == null)
			return;
		foreach (var analyst in analysts)
		{
			try
			{
				analyst.Dispose();
			}
			catch (Exception ex)
			{
				ErrorLogger.LogException(ex, string.Format("Channel {0}: analyst {1} failed to stop", ChannelId, analyst.GetType().GUID));
			}
		}
	}
}
