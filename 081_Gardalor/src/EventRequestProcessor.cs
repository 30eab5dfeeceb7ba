/*
 * Streams real-time channel events to an authorized client as JSON lines over a chunked response
 * that stays open until a stop is requested. ProcessRequest parses the query, attaches one shared
 * queue to each selected channel under a per-instance id, and then drains that queue in a loop.
 * The loop filters events, debounces motion and sends keep-alives during silence. When the loop
 * ends, the queue is detached from every recorded channel and disposed.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Runtime.Serialization;
using System.Collections.Generic;

using Gardalor;
using Gardalor.Config;
using Gardalor.ClientServer;
using Gardalor.RealTimeFrameProviding;

[RawRequestProcessorRegInfo(RequestName = "event", RequestProcessorType = typeof(EventRequestProcessor), NeedAuth = true)]
class EventRequestProcessor : RequestProcessorBase
{
	private bool _demoForDeveloperOnly = false;

	private static readonly System.Guid _CHANNEL_EVENT_TYPE_CYCLE_EVERY_5TH = Guid.Parse("C9D6D086-C965-4CF8-AEF6-85B3894E3A4A");
	private static readonly System.Guid _CHANNEL_EVENT_TYPE_CHANNEL_STATE_IS_CHANGED = Guid.Parse("B102C212-4E53-3BA0-83A3-E761274BCBA9");

	private bool _showOnlyChannelSource = false;
	private int _currentNetworkId = 0;						// фильтр по номеру сети
	private bool _stopRequested;
	private Guid? _exposedEventType;

	private readonly IChannelSource _channelSource;
	/// <summary>
	/// This is the key under which the queue is attached to each channel and later detached from
	/// it; a fresh value per instance keeps concurrent requests apart.
	/// </summary>
	private readonly Guid _eventId = Guid.NewGuid();
	private readonly InfoChannelEventQueue _queue = new InfoChannelEventQueue(500);
	private Guid _listenToEventType = Guid.Empty;
	private Guid _lastSelectedChannelId = Guid.Empty;
	private readonly List<Guid> _lastHandledChannelIds = new List<Guid>();
	/// <summary>
	/// Holds, per channel, the tick of the last motion event let through; an entry exists only
	/// between a passed motion event and the next no-motion event.
	/// </summary>
	private readonly Dictionary<Guid, int> _channelSyncCounterMap = new Dictionary<Guid, int>();

	private readonly EventJsonSerializer _eventSerializer = new EventJsonSerializer();	// используется только при генерации в дебаге imitated-событий

	public EventRequestProcessor(IChannelSource channelSource)
	{
		_channelSource = channelSource;
	}

	protected override void ConfigureResponse()
	{
		HttpResponse.SendChunked = true;
		HttpResponse.KeepAlive = false;
		HttpResponse.ContentType = "application/json";
		HttpResponse.ContentEncoding = Encoding.UTF8;

		base.OnBeforeWritingResponse();
	}

	// парсим параметры запроса (в т.ч. per-channel)
	private bool _AcceptRequestParameters()
	{
		string filterParameterStr;
		if (requestParameterMap.TryGetValue("filter", out filterParameterStr))
		{
			// A filter that is not a Guid ends the request with no error text and with nothing
			// attached.
			if (!Guid.TryParse(filterParameterStr, out _listenToEventType))
			{
				return false;
			}

			// The state-changed type is not subscribed directly: the cycle type is listened to
			// instead, and the state-changed id is kept in _exposedEventType for the serializer.
			if (_listenToEventType == _CHANNEL_EVENT_TYPE_CHANNEL_STATE_IS_CHANGED)
			{
				_listenToEventType = _CHANNEL_EVENT_TYPE_CYCLE_EVERY_5TH;
				_exposedEventType = _CHANNEL_EVENT_TYPE_CHANNEL_STATE_IS_CHANGED;
			}

			if (!_CheckEventType(_listenToEventType))
			{
				ErrorOccured("Wrong filter option. Event not found.");
				return false;
			}
		}

		if (requestParameterMap.ContainsKey("channelid"))
		{
			// If the value doesn't parse, the id becomes Guid.Empty, yet only that single channel
			// is still tried.
			Guid.TryParse(requestParameterMap["channelid"], out _lastSelectedChannelId);
			_showOnlyChannelSource = true;
		}

		if (requestParameterMap.ContainsKey("networkId"))
		{
			int.TryParse(requestParameterMap["networkId"], out _currentNetworkId);
		}


		string modeParameterStr;
		if (requestParameterMap.TryGetValue("mode", out modeParameterStr))
		{
			if (string.Compare(modeParameterStr, "demo", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				_demoForDeveloperOnly = true;
			}
		}

		return true;
	}

	private void _Attach()
	{
		if (_showOnlyChannelSource)
		{
			if (_AttachSpecifiedChannel(_lastSelectedChannelId))
			{
				// The selected id is recorded only when attaching succeeds, so the detach pass
				// covers it.
				_lastHandledChannelIds.Add(_lastSelectedChannelId);
			}
			return;
		} 

		// Without a channel id, every enabled channel in the user's config for the given network
		// id is attached; the network id is 0 when unset or unparsable.
		var cfg = ChannelDirectory.ChannelManager.GetClientCommonConfig(User, _currentNetworkId);
		var channelConfigs = cfg.ChannelsConfig.SecChannels.Where(x => !x.IsDisabled);

		foreach (SecChannel channel in channelConfigs)
		{
			if (_AttachSpecifiedChannel(channel.Id))
			{
				_lastHandledChannelIds.Add(channel.Id);
			}
		}
	}

#region Запуск потока обработки/отправки ивентов

	private bool _AttachSpecifiedChannel(Guid channelId)
	{
		RealTimeCameraChannel rtChannel = _channelSource.GetRtChannel(channelId, User);
		if (rtChannel == null)
		{
			return false;
		}

		// Guid.Empty means no filter was given, so the overload without an event type is used.
		if (_listenToEventType == Guid.Empty)					// работаем в режиме 'ивент по умолчанию'
		{
			rtChannel.AttachEventQueue(_eventId, _queue);
		}
		else
		{
			rtChannel.AttachEventQueue(_eventId, _queue, _listenToEventType);
		}

		return true;
	}

	private void _DetachAll()
	{
		foreach (Guid channelId in _lastHandledChannelIds)
		{
			_DetachSpecifiedChannel(channelId);
		}
	}

	private void _DetachSpecifiedChannel(Guid channelId)
	{
		RealTimeCameraChannel rtChannel = _channelSource.GetRtChannel(channelId, User);
		if (rtChannel == null)
		{
			return;
		}

		rtChannel.DetachEventQueue(_eventId);
	}


	private static bool _CheckEventType(System.Guid eventType)
	{
		EventDescription ed;
		if (!DeviceTypeCatalog.GetInstance().EventDescriptions.TryGetValue(eventType, out ed))
		{
			return false;
		}

		// An event type is accepted only if it is in the catalog, is marked for the HTTP API and
		// has a non-empty GUI name. This check gates both the filter parameter and each event
		// sent.
		return ed.EventType.HasHttpApiAttribute() && !string.IsNullOrEmpty(ed.GUIName);
	}

	private void _FillThatResponse()
	{
		try
		{
            if (_lastHandledChannelIds.Count == 0)
			{
				ErrorOccured("Channels not found");
				return;
			}

			if (_demoForDeveloperOnly)
			{
				_WriteDebugData();
				return;
			}

			int lastKeepAliveTime = Environment.TickCount;

			StreamWriter sw = new StreamWriter(HttpResponse.OutputStream, Encoding.UTF8);
			sw.AutoFlush = true;

			while (!_stopRequested)
			{
				// Dequeue is given 1000 as its timeout, so the loop re-checks the stop flag after
				// each timed-out wait even when no events arrive.
				CoreEvent coreEvent = _queue.Dequeue(1000);

				if (coreEvent == null)
				{
					// During silence, a keep-alive event with an empty channel id is built only
					// once GreaterElapsed reports 5000 past lastKeepAliveTime. It still has to
					// pass _CheckEventType below.
					if (!ChannelDirectory.GreaterElapsed(ref lastKeepAliveTime, 5 * 1000))
					{
						continue;
					}

					var keepAliveEvent = new KeepAliveEvent { Comment = "KeepAlive" };
					var evWrapper = CoreEvent.CreateChannelEvent(Guid.Empty, keepAliveEvent, InitiatorProvider.GetInitiator(SystemInitiatorTypes.Monitoring));
					evWrapper.RawEvent.EventTime = DateTime.UtcNow;
					coreEvent = evWrapper;
				}

				RawEvent rawEvent = coreEvent.RawEvent;

				// отбраковка дребезга детекции на 1 Hz 
				if (rawEvent is MotionDetectionEvent)
				{
					int prevTick;
					if (!_channelSyncCounterMap.TryGetValue(coreEvent.ChannelId, out prevTick))
					{
						_channelSyncCounterMap.Add(coreEvent.ChannelId, Environment.TickCount);
					}
					else
					{
						if (!ChannelDirectory.IsElapsed(prevTick, 1000))
						{
							continue;
						}
						_channelSyncCounterMap[coreEvent.ChannelId] = Environment.TickCount;
					}
				}
				else if (rawEvent is NoMotionDetectionEvent)
				{
					// A no-motion event clears the mark, so the next motion event on that channel
					// is sent at once.
					if (_channelSyncCounterMap.ContainsKey(coreEvent.ChannelId))
					{
						_channelSyncCounterMap.Remove(coreEvent.ChannelId);
					}
				}

				if (_CheckEventType(rawEvent.GetType().GUID))
				{
					var serializedEvent = EventSerializer.GetSerializedEvent(coreEvent, _exposedEventType);
					sw.WriteLine(serializedEvent);
					lastKeepAliveTime = Environment.TickCount;
				}
			}
		}
		finally
		{
			// This runs on every exit from the method, including the early error returns, so each
			// recorded channel is asked to drop the queue.
			_Dispose();
		}
	}

	// отладочный вывод событий сжатой информации о каналах
	private void _WriteDebugData()
	{
		StreamWriter sw = new StreamWriter(HttpResponse.OutputStream, Encoding.UTF8);
		sw.AutoFlush = true;

		while (!_stopRequested)
		{
			// Demo mode ignores the attached channels and the queue: once per second, an
			// uninitialized instance of the cycle event type is stamped with the current time and
			// serialized.
			EventDescription evDesc = DeviceTypeCatalog.GetInstance().EventDescriptions[_CHANNEL_EVENT_TYPE_CYCLE_EVERY_5TH];	// выводить по одному сериализованному сжатому состоянию каждые 1 сек
			
			RawEvent ev = (RawEvent)FormatterServices.GetUninitializedObject(evDesc.EventType);
			ev.EventTime = DateTime.UtcNow;
			CoreEvent coreEvent = CoreEvent.CreateChannelEvent(Guid.Empty, ev, InitiatorProvider.GetInitiator(SystemInitiatorTypes.Monitoring));

			evDesc = DeviceTypeCatalog.GetInstance().EventDescriptions[ coreEvent.RawEvent.GetType().GUID ];
			
			// вывод информации о каждом состоянии по 1 сек
			ChannelEvent2Serializer jser = new ChannelEvent2Serializer(coreEvent.RawEvent, coreEvent.ChannelId, coreEvent.EventCategory, _exposedEventType, evDesc);

			string forDebug = _eventSerializer.Serialize(jser);

			sw.WriteLine(forDebug);

			System.Threading.Thread.Sleep(1000);
		}
	}
#endregion

	public override void ProcessRequest()
	{
		// The request body is not read, so its stream is closed up front.
		HttpRequest.InputStream.Close();

		// произойдет, если неправильно задан фильтр
		if (!_AcceptRequestParameters())
		{
			return;
		}

		_Attach();
		_FillThatResponse();
	}

	private void _Dispose()
	{
		_DetachAll();
		_queue.Dispose();
	}

	public override void OnStopRequested(IEnumerable<Guid> channelIds)
	{
		// This only sets the flag; a running loop sees it at its next iteration.
		_stopRequested = true;
	}
}
