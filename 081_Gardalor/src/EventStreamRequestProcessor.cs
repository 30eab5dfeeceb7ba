using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;

using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using CommonTools.DataQueue;

/// <summary>
/// Процессор запросов, отвечает за отдачу событий, клиенту, который проигрывает
/// </summary>
[RawRequestProcessorRegInfo(NeedAuth = true, RequestName = "event", RequestProcessorType = typeof(EventStreamRequestProcessor))]
internal class EventStreamRequestProcessor : RequestProcessorBase
{
	/// <summary>
	/// The demo motion id as a filter is swapped for the no-motion id for matching, while the
	/// requested id is kept for serialization.
	/// </summary>
	private static readonly Guid _demoNoMotionId = Guid.Parse("C9D6D086-C965-4CF8-AEF6-85B3894E3A4A");
	private static readonly Guid _demoMotionId = Guid.Parse("B102C212-4E53-3BA0-83A3-E761274BCBA9");

	/// <summary>
	/// Запускать генерацию событий на стороне сервера
	/// </summary>
	private bool _demo;

	/// <summary>
	/// Получать события только для выбранного канала
	/// </summary>
	private bool _specificChannel;

	/// <summary>
	/// Нужно ли остановить алгоритм отправки событий клиенту
	/// </summary>
	private bool _terminate;

	/// <summary>
	/// ID фильтра по фильтру собтий
	/// </summary>
	private Guid? _requestedEventGuid;

	/// <summary>
	/// Форматирует событие в JSON
	/// </summary>
	private readonly EventJsonSerializer _infoEvent;

	/// <summary>
	/// Поставщик информации о конфигурации канала
	/// </summary>
	private readonly IChannelsConfigReader _channelsConfigReader;

	/// <summary>
	/// ID потокобезопасной очереди событий InfoChannelEvent
	/// </summary>
	private readonly Guid _sinkId = Guid.NewGuid();

	/// <summary>
	/// Потокобезопасная очередь события InfoChannelEvent
	/// </summary>
	private readonly DataQueue<CoreEvent> _inputQueue = new DataQueue<CoreEvent>(500);

	/// <summary>
	/// ID события для фильтрации записей
	/// </summary>
	private Guid _eventId = Guid.Empty;

	/// <summary>
	/// ID канала для фильтрации записей
	/// </summary>
	private Guid _channelId = Guid.Empty;

	/// <summary>
	/// ID каналов по которым мы получаем информацию о событиях
	/// </summary>
	private readonly List<Guid> _attachedChannels = new List<Guid>();

	/// <summary>
	/// Информация о событиях, получаемых с видеосервера
	/// </summary>
	private readonly Dictionary<Guid, int> _lastEventSendTicks = new Dictionary<Guid, int>(); 
	
	private readonly IVideoServerBehaviour _videoserverBehaviour;

	public EventStreamRequestProcessor(IVideoServerBehaviour videoserverBehaviour, IChannelsConfigReader channelsConfigReader)
	{
		_videoserverBehaviour = videoserverBehaviour;
		_channelsConfigReader = channelsConfigReader;
		_infoEvent = new EventJsonSerializer(channelsConfigReader);
	}

	/// <summary>
	/// The response is chunked and unbounded, so the connection is not kept alive after the stream
	/// ends.
	/// </summary>
	protected override void SetResponseHeaders()
	{
		HttpResponse.SendChunked = true;
		HttpResponse.KeepAlive = false;
		HttpResponse.ContentType = "application/json";
		HttpResponse.ContentEncoding = Encoding.UTF8;
		base.SetResponseHeaders();
	}

	/// <summary>
	/// Разбирает и обрабатывает параметры запроса
	/// </summary>
	/// <returns>Параметры успешно обработаны</returns>
	private bool ProcessQuery()
	{
		string stringEvent;
		if (QueryParameters.TryGetValue("filter", out stringEvent))
		{
			var result = Guid.TryParse(stringEvent, out _eventId);
			if (!result)
				return false;
			// The client asks for the demo motion id, but queues are filtered on the no-motion
			// event. _requestedEventGuid carries the original id into the JSON.
			if (_eventId == _demoMotionId)
			{
				_eventId = _demoNoMotionId;
				_requestedEventGuid = _demoMotionId;
			}

			if (!IsEventAvailable(_eventId))
			{
				SendError("Wrong filter option. Event not found.");
				return false;
			}
		}

		if (QueryParameters.ContainsKey("channelid"))
		{
			// A malformed channelid still sets specific-channel mode, with Guid.Empty as the
			// channel. It is added to _attachedChannels only if attaching succeeds.
			Guid.TryParse(QueryParameters["channelid"], out _channelId);
			_specificChannel = true;
		}

		string demo;
		if (QueryParameters.TryGetValue("mode", out demo) && string.Compare(demo, "demo", StringComparison.InvariantCultureIgnoreCase) == 0)
			_demo = true;

		return true;
	}

	/// <summary>
	/// Подключиться к видеоканалам по которым мы хотим получать информацию о событиях
	/// </summary>
	private void AttachChannels()
	{
		if (_specificChannel)
		{
			if (AttachChannel(_channelId))
				_attachedChannels.Add(_channelId);
			return;
		}

		// Channels whose source cannot be resolved are skipped, so they are not later detached.
		foreach (var channel in _channelsConfigReader.SecChannels.Where(x => !x.IsDisabled))
		{
			if (!AttachChannel(channel.Id))
				continue;

			_attachedChannels.Add(channel.Id);
		}
	}

	/// <summary>
	/// Подключиться к видеоканалу
	/// </summary>
	/// <param name="channelId">ID видеоканала</param>
	/// <returns>Успешно</returns>
	private bool AttachChannel(Guid channelId)
	{
		var channelSource = _videoserverBehaviour.GetRtChannel(channelId, ChannelAccessContext);
		if (channelSource == null)
			return false;

		// Guid.Empty means no filter was given, so all events of the channel are queued.
		if (_eventId != Guid.Empty)
			channelSource.AttachEventQueue(_sinkId, _inputQueue, _eventId);
		else
			channelSource.AttachEventQueue(_sinkId, _inputQueue);

		return true;
	}

	/// <summary>
	/// Отключиться от источников видеоканалов
	/// </summary>
	private void DetachChannels()
	{
		foreach (var channel in _attachedChannels)
		{
			DetachChannel(channel);
		}
	}

	/// <summary>
	/// Отключиться от видеоканала
	/// </summary>
	/// <param name="channelId">ID видеоканала</param>
	private void DetachChannel(Guid channelId)
	{
		var channelSource = _videoserverBehaviour.GetRtChannel(channelId, ChannelAccessContext);
		if (channelSource == null)
			return;

		channelSource.DetachEventQueue(_sinkId);
	}

	/// <summary>
	/// Проверяет, является ли событие доступным для клиента по событию
	/// При проигрывании возможен список событий, доступных для поиска по заданному критерию
	/// </summary>
	/// <param name="eventId">ID события</param>
	/// <returns>Доступно</returns>
	private static bool IsEventAvailable(Guid eventId)
	{
		EventDescription info;
		if (!AnalystSource.GetInstance().EventDescriptions.TryGetValue(eventId, out info))
			return false;

		// An event counts as available only if it is used by the HTTP API and has a display name.
		return HttpEventDataExtractor.IsUsedInHttpApi(info.EventType) && !string.IsNullOrEmpty(info.GUIName);
	}

	/// <summary>
	/// Алгоритм основного потока запроса для отправки событий
	/// </summary>
	private void SendEvent()
	{
		try
		{
			// With no channels the client gets an error instead of an empty stream. Cleanup still
			// runs through finally.
			if (_attachedChannels.Count == 0)
			{
				SendError("Channels not found");
				return;
			}

			if (_demo)
			{
				DemoCycle();
				return;
			}

			var lastSentEvent = Environment.TickCount;
			var writer = new StreamWriter(HttpResponse.OutputStream, Encoding.UTF8) { AutoFlush = true };
			while (!_terminate)
			{
				// A one-second wait lets _terminate be checked at least once per second.
				var coreEvent = _inputQueue.Dequeue(1000);
				if (coreEvent == null)
				{
					// A keep-alive goes out only after 5 s without any written event, because
					// lastSentEvent is reset on every write.
					if (TimeHelper.IsTimeElapsed(ref lastSentEvent, 5000))
					{
						var keepAlive = new KeepAliveEvent {Comment = "KeepAlive"};
						coreEvent = CoreEvent.CreateChannelEvent(
							Guid.Empty,
							keepAlive,
							InitiatorProvider.GetInitiator(SystemInitiatorTypes.MemoryProcessor),
							EventCategories.None);
						coreEvent.RawEvent.EventTime = DateTime.UtcNow;
					}
					else
					{
						continue;
					}
				}

				var eventRaw = coreEvent.RawEvent;

				// Временный костыль, пока не разберемся с тем, что MotionDetection приходит ОЧЕНЬ часто.
				if (eventRaw is MotionDetectionEvent)
				{
					int channelLastSentTick;
					if (!_lastEventSendTicks.TryGetValue(coreEvent.ChannelId, out channelLastSentTick))
					{
						// The first motion event of a channel is always sent. Later ones within
						// 1000 ms of the last sent one are dropped.
						_lastEventSendTicks.Add(coreEvent.ChannelId, Environment.TickCount);
					}
					else
					{
						if (!TimeHelper.IsElapsed(channelLastSentTick, 1000))
							continue;
						_lastEventSendTicks[coreEvent.ChannelId] = Environment.TickCount;
					}
				}
				// Сброс блокировки
				else if (eventRaw is NoMotionDetectionEvent)
				{
					// A no-motion event clears the throttle, so the next motion event on that
					// channel is sent at once.
					if (_lastEventSendTicks.ContainsKey(coreEvent.ChannelId))
						_lastEventSendTicks.Remove(coreEvent.ChannelId);
				}

				if (!NeedSendEvent(eventRaw))
				{
					continue;
				}

				var eventJson = CoreEventSerializer.GetSerializedEvent(coreEvent, _requestedEventGuid, _channelsConfigReader);
				writer.WriteLine(eventJson);
				lastSentEvent = Environment.TickCount;
			}
		}
		finally
		{
			Cleanup();
		}
	}

	private static bool NeedSendEvent(RawEvent rawEvent)
	{
		var isEventAvailable = IsEventAvailable(rawEvent.GetType().GUID);
		// Keep-alives are not in the event descriptions, so they are let through explicitly.
		return rawEvent is KeepAliveEvent || isEventAvailable;
	}

	/// <summary>
	/// Алгоритм демо-отправки событий, игнорируя запрос клиента и отсылая самостоятельно заранее определенные события
	/// </summary>
	private void DemoCycle()
	{
		var writer = new StreamWriter(HttpResponse.OutputStream, Encoding.UTF8) { AutoFlush = true };
		while (!_terminate)
		{
			var info = AnalystSource.GetInstance().EventDescriptions[_demoNoMotionId];
			// The event is created without running constructors. Only EventTime is set before
			// serialization.
			var rawEvent = (RawEvent)FormatterServices.GetUninitializedObject(info.EventType);
			rawEvent.EventTime = DateTime.UtcNow;
			var coreEvent = CoreEvent.CreateChannelEvent(Guid.Empty, rawEvent, InitiatorProvider.GetInitiator(SystemInitiatorTypes.MemoryProcessor),
				EventCategories.None);
			info = AnalystSource.GetInstance().EventDescriptions[coreEvent.RawEvent.GetType().GUID];
			var eventData = new EventEnvelope(coreEvent.RawEvent, coreEvent.ChannelId, coreEvent.EventCategory, _requestedEventGuid, info);
			writer.WriteLine(_infoEvent.SerializeEvent(eventData));
			Thread.Sleep(1000);
		}
	}

	public override void ProcessRequest()
	{
		// The event request has no body, so input is closed before streaming starts.
		HttpRequestContext.InputStream.Close();

		if (!ProcessQuery())
			return;

		AttachChannels();
		SendEvent();
	}

	/// <summary>
	/// Производит очистку, обычно когда закрывается канал с клиентом
	/// </summary>
	private void Cleanup()
	{
		DetachChannels();
		_inputQueue.Dispose();
	}

	public void CancelStreaming(IEnumerable<Guid> connectionIds)
	{
		// Only sets a flag. The send loop exits within about a second in normal mode, or after the
		// current one-second sleep in demo mode.
		_terminate = true;
	}
}
