/*
 * Pairs a raw frame-provider event with the channel it came from and its ONVIF event topics,
 * exposing all three as read-only properties.
 */
using System;
using MacroscopEvent = Gardalor.RealTimeFrameProviding.RawEvent;

class ChannelEvent
{
	public ChannelEvent(MacroscopEvent rawEvent, Guid channelId, string[] onvifEventTopics)
	{
		RawEvent = rawEvent;
		_onvifEventTopics = onvifEventTopics;
		_channelId = channelId;
	}

	public MacroscopEvent RawEvent { get; }
	public Guid ChannelId => _channelId;
	public string[] Topics => _onvifEventTopics;

	private readonly Guid _channelId;
	private readonly string[] _onvifEventTopics;
}
