using System;
using System.Collections.Generic;
using System.Linq;
using CommonTools.DataQueue;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding.Statistics;

namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>
	/// The live channel of one camera: takes the frames its camera service (CameraService) receives and hands a copy
	/// of each to every queue attached to the frame's stream type, and hands the channel's events (those its
	/// EventReceiver passes on, the camera service's events, and system events) to every attached event queue while events processing runs. A stream of the camera service runs while it is started explicitly
	/// (StartReceivingFrames) or, with auto start on, while a queue is attached to it; a disabled stream type never
	/// runs. With frame caging on, each frame goes out with the frames since the last independent frame of its stream
	/// (its dependencies), so a subscriber can decode from any frame it gets; with caging started at once
	/// (_startCagingIt) the cage is kept from the first frame, else dependent frames before the first independent one
	/// are dropped.
	/// </summary>
	public class RealTimeCameraChannel : IRawFramesProvider, IDisposable
	{
		private readonly object _syncRoot = new object();

		private readonly bool _startCagingIt;

		private readonly bool _isFrameCagingEnabled;

		private readonly Dictionary<ChannelStreamTypes, Dictionary<Guid, FrameSubscriber>> _frameQueues =
			new Dictionary<ChannelStreamTypes, Dictionary<Guid, FrameSubscriber>>();

		private readonly Dictionary<ChannelStreamTypes, StreamCage> _cages = new Dictionary<ChannelStreamTypes, StreamCage>();

		private readonly Dictionary<Guid, IQueueWriter<CoreEvent>> _eventQueues = new Dictionary<Guid, IQueueWriter<CoreEvent>>();
		private readonly Dictionary<Guid, Guid> _eventTypeFilters = new Dictionary<Guid, Guid>();

		private ChannelStreamTypes _disabledStreams;

		private ChannelStreamTypes _noAutoStartStreams;

		private ChannelStreamTypes _startedStreams;

		private ChannelStreamTypes _runningStreams;

		private bool _isEventsProcessing;

		private bool _isDisposed;

		private ICameraServiceProvider _cameraService;

		private EventReceiver _eventReceiver;

		public RealTimeCameraChannel(bool _startCagingIt, bool _isFrameCagingEnabled = true)
		{
			this._startCagingIt = _startCagingIt;
			this._isFrameCagingEnabled = _isFrameCagingEnabled;
			CreateTime = DateTime.UtcNow;
		}

		public Guid ChannelId { get; set; }

		public string Name { get; set; }

		public SecChannel ChDef { get; set; }

		public bool IsMulticast { get; set; }

		public bool IsUpdateCapabilitiesEnabled { get; set; }

		/// <summary>
		/// The channel's scenario actions by the id of the event that starts them (from its definition).
		/// </summary>
		public Dictionary<Guid, List<ScenarioAction>> EventHandlers { get; set; }

		/// <summary>
		/// The channel's command side (its device's PTZ and digital outputs).
		/// </summary>
		public ServerCommandProcessor CommandProcessor { get; set; }

		/// <summary>
		/// Runs a command on the channel's device through its command processor (a digital output set, ...): on the
		/// caller's thread, or on the thread pool when executeAsync (a failure then is only logged).
		/// </summary>
		public void ExecCommand(Gardalor.IpDevices.Commands.ChannelCommand command, bool executeAsync = true)
		{
			if (SwitchRecording(command))
				return;
			var service = CommandProcessor.IpDeviceCommandsService;
			if (!executeAsync)
			{
				service.ExecuteCommand(command);
				return;
			}
			System.Threading.ThreadPool.QueueUserWorkItem(_ =>
			{
				try { service.ExecuteCommand(command); }
				catch (Exception ex) { LoggerFactory.GetLogger("RealTimeCameraChannel").LogInfo("Command " + command.GetType().Name + " of channel " + ChannelId + " failed: " + ex.Message); }
			});
		}

		private DateTime _manualRecordingEndUtc;
		private bool _recordingStopped;
		private System.Threading.Timer _manualRecordingEnd;

		/// <summary>
		/// The recording commands are the channel's own (not its device's): an operator's start records the channel
		/// for the command's duration, a stop stops its recording until a start; the archive-rate limit, which the
		/// recording here does not apply (it takes every frame), is lifted as it stands. State.ArchiveRec follows.
		/// </summary>
		private bool SwitchRecording(Gardalor.IpDevices.Commands.ChannelCommand command)
		{
			var enable = command as Gardalor.IpDevices.Commands.EnableRecordingCommand;
			if (enable == null && !(command is Gardalor.IpDevices.Commands.DisableRecordingCommand))
				return command is Gardalor.IpDevices.Commands.LimitArchiveRecordRateCommand;
			lock (_syncRoot)
			{
				_recordingStopped = enable == null;
				_manualRecordingEndUtc = enable == null ? DateTime.MinValue : DateTime.UtcNow.AddMilliseconds(enable.DurationMs);
				if (_manualRecordingEnd != null)
					_manualRecordingEnd.Dispose();
				_manualRecordingEnd = enable == null ? null : new System.Threading.Timer(_ => State.ArchiveRec = IsRecording(), null, enable.DurationMs, System.Threading.Timeout.Infinite);
			}
			State.ArchiveRec = IsRecording();
			return true;
		}

		/// <summary>
		/// Whether the channel's frames go to the archive now: during an operator's recording, else as its definition
		/// says (ArchiveEnabled) unless an operator stopped it.
		/// </summary>
		internal bool IsRecording()
		{
			lock (_syncRoot)
				return DateTime.UtcNow < _manualRecordingEndUtc || (!_recordingStopped && ChDef != null && ChDef.ArchiveEnabled);
		}

		private global::ChannelAnalyser.ChannelStreams _archiveConroller;

		/// <summary>
		/// The archive queues of the channel's analyser (its main and alternative video for the archive); they record
		/// while the channel does (IsRecording).
		/// </summary>
		internal global::ChannelAnalyser.ChannelStreams ArchiveConroller
		{
			get { return _archiveConroller; }
			set
			{
				_archiveConroller = value;
				if (value != null)
					value.Channel = this;
			}
		}

		private readonly Dictionary<Guid, PluginSettings> _eventProcessors = new Dictionary<Guid, PluginSettings>();

		private readonly Dictionary<Guid, EventProcessor> _runningEventProcessors = new Dictionary<Guid, EventProcessor>();

		/// <summary>
		/// Attaches an event processor plug-in to the channel with its settings: the processor the plug-in registered
		/// under that id (PluginFactory.GetDeviceRegistry().CreateEventProcessor) is made and started with them, and
		/// what it raises becomes the channel's event (its initiator the processor's id). One attached already is
		/// stopped and started again with the new settings. A processor no plug-in registered, or one that fails to
		/// start, is logged and does not run.
		/// </summary>
		public void AttachEventProcessor(Guid processorId, PluginSettings settings)
		{
			EventProcessor previous;
			lock (_eventProcessors)
			{
				_eventProcessors[processorId] = settings;
				if (_runningEventProcessors.TryGetValue(processorId, out previous))
					_runningEventProcessors.Remove(processorId);
			}
			StopEventProcessor(processorId, previous);

			var processor = StartEventProcessor(processorId, settings);
			if (processor == null)
				return;
			lock (_eventProcessors)
			{
				if (!_isDisposed && _eventProcessors.ContainsKey(processorId) && !_runningEventProcessors.ContainsKey(processorId))
				{
					_runningEventProcessors[processorId] = processor;
					return;
				}
			}
			StopEventProcessor(processorId, processor);
		}

		/// <summary>
		/// Detaches (and stops) every event processor that is not among those given.
		/// </summary>
		public void DetachNotActiveEventProcessors(IEnumerable<Guid> activeProcessorIds)
		{
			var active = new HashSet<Guid>(activeProcessorIds ?? Enumerable.Empty<Guid>());
			var stopped = new List<KeyValuePair<Guid, EventProcessor>>();
			lock (_eventProcessors)
			{
				foreach (var processorId in _eventProcessors.Keys.Where(id => !active.Contains(id)).ToList())
				{
					_eventProcessors.Remove(processorId);
					EventProcessor processor;
					if (_runningEventProcessors.TryGetValue(processorId, out processor))
					{
						_runningEventProcessors.Remove(processorId);
						stopped.Add(new KeyValuePair<Guid, EventProcessor>(processorId, processor));
					}
				}
			}
			foreach (var pair in stopped)
				StopEventProcessor(pair.Key, pair.Value);
		}

		private EventProcessor StartEventProcessor(Guid processorId, PluginSettings settings)
		{
			EventProcessor processor = null;
			try
			{
				processor = global::PluginFactory.GetDeviceRegistry().CreateEventProcessor(processorId);
				if (processor == null)
				{
					LoggerFactory.LogError(string.Format("Channel {0}: event processor {1} is not registered", ChannelId, processorId));
					return null;
				}
				var initiator = new ExternalEventInitiator(processorId);
				processor.GenerateEvent = (rawEvent, isAlarm) =>
				{
					if (rawEvent != null)
						DistributeSystemEvent(CoreEvent.CreateChannelEvent(ChannelId, rawEvent, initiator, EventCategories.None));
				};
				processor.Initialize(settings);
				return processor;
			}
			catch (Exception ex)
			{
				LoggerFactory.LogException(ex, string.Format("Channel {0}: event processor {1} could not be started", ChannelId, processorId));
				StopEventProcessor(processorId, processor);
				return null;
			}
		}

		private void StopEventProcessor(Guid processorId, EventProcessor processor)
		{
			if (processor == null)
				return;
			try
			{
				processor.Dispose();
			}
			catch (Exception ex)
			{
				LoggerFactory.LogException(ex, string.Format("Channel {0}: event processor {1} failed to stop", ChannelId, processorId));
			}
		}

		/// <summary>
		/// When the channel was made (UTC).
		/// </summary>
		public DateTime CreateTime { get; }

		Guid IRawFramesProvider.SourceId => ChannelId;

		/// <summary>
		/// The camera service the frames come from; setting another one stops the streams running on the old one and
		/// starts them on the new one.
		/// </summary>
		/// <summary>How the channel's streams fare, and its recording.</summary>
		public ChannelState State { get; } = new ChannelState();

		public ICameraServiceProvider CameraService
		{
			get { return _cameraService; }
			set
			{
				lock (_syncRoot)
				{
					if (_cameraService == value)
						return;
					var running = _runningStreams;
					if (_cameraService != null)
					{
						StopStreams(running);
						_cameraService.NewRawFrame -= CameraServiceOnNewRawFrame;
						if (_cameraService is CameraStreamProvider oldProvider)
							oldProvider.NewRawEvent -= CameraServiceOnNewRawEvent;
					}
					_cameraService = value;
					if (_cameraService != null)
					{
						_cameraService.NewRawFrame += CameraServiceOnNewRawFrame;
						if (_cameraService is CameraStreamProvider provider)
							provider.NewRawEvent += CameraServiceOnNewRawEvent;
						UpdateStreams();
					}
				}
			}
		}

		public void AttachFrameQueue(ChannelStreamTypes channelStreamType, Guid subscrId, IQueueWriter<FrameRef> queue)
		{
			if (queue == null)
				throw new ArgumentNullException(nameof(queue));
			lock (_syncRoot)
			{
				if (!_frameQueues.TryGetValue(channelStreamType, out var queues))
					_frameQueues[channelStreamType] = queues = new Dictionary<Guid, FrameSubscriber>();
				queues[subscrId] = new FrameSubscriber(queue);
				UpdateStreams();
			}
		}

		public void DetachFrameQueue(ChannelStreamTypes channelStreamType, Guid subscrId)
		{
			lock (_syncRoot)
			{
				if (_frameQueues.TryGetValue(channelStreamType, out var queues) && queues.Remove(subscrId) && queues.Count == 0)
					_frameQueues.Remove(channelStreamType);
				UpdateStreams();
			}
		}

		/// <summary>
		/// Detaches the subscriber's queues from every stream type.
		/// </summary>
		public void FullDetachFrameQueue(Guid subscrId)
		{
			lock (_syncRoot)
			{
				foreach (var streamType in _frameQueues.Keys.ToList())
				{
					var queues = _frameQueues[streamType];
					if (queues.Remove(subscrId) && queues.Count == 0)
						_frameQueues.Remove(streamType);
				}
				UpdateStreams();
			}
		}

		/// <summary>
		/// The statistics of the channel's streams as the server's StreamStatisticsUpdater last filled them.
		/// </summary>
		public ChannelStatistics GetStreamsStatistics()
		{
			return ChannelStatisticsCollector.ForChannel(ChannelId).Statistics;
		}

		/// <summary>
		/// Sends a sound frame to the camera through the camera service.
		/// </summary>
		public void SendSound(RawSoundFrame frame)
		{
			ICameraServiceProvider cameraService;
			lock (_syncRoot)
			{
				if (_isDisposed)
					return;
				cameraService = _cameraService;
			}
			if (cameraService != null)
				cameraService.SendSound(frame);
		}

		/// <summary>
		/// True when a queue attached to a stream of these types has been attached for at least the given seconds.
		/// </summary>
		public bool AnyLongLivedSubscriber(ChannelStreamTypes channelStreamType, double seconds)
		{
			var now = DateTime.UtcNow;
			lock (_syncRoot)
			{
				return _frameQueues.Where(pair => (pair.Key & channelStreamType) != 0)
					.SelectMany(pair => pair.Value.Values)
					.Any(subscriber => (now - subscriber.AttachTime).TotalSeconds >= seconds);
			}
		}

		/// <summary>
		/// The stream types never run from now on, whatever is attached or started; running ones stop.
		/// </summary>
		public void DisableStreamType(ChannelStreamTypes channelStreamType)
		{
			lock (_syncRoot)
			{
				_disabledStreams |= channelStreamType;
				UpdateStreams();
			}
		}

		public void DisableAutoStart(ChannelStreamTypes channelStreamType)
		{
			lock (_syncRoot)
			{
				_noAutoStartStreams |= channelStreamType;
				UpdateStreams();
			}
		}

		public void EnableAutoStart(ChannelStreamTypes channelStreamType)
		{
			lock (_syncRoot)
			{
				_noAutoStartStreams &= ~channelStreamType;
				UpdateStreams();
			}
		}

		public void StartReceivingFrames(ChannelStreamTypes channelStreamType)
		{
			lock (_syncRoot)
			{
				_startedStreams |= channelStreamType;
				UpdateStreams();
			}
		}

		public void StopReceivingFrames(ChannelStreamTypes channelStreamType)
		{
			lock (_syncRoot)
			{
				_startedStreams &= ~channelStreamType;
				UpdateStreams();
			}
		}

		/// <summary>
		/// Stops every running stream of the camera service; the queues stay attached and the explicit starts are
		/// kept, so FullStartReceivingFrames starts the same streams again.
		/// </summary>
		public void FullStopReceivingFrames()
		{
			lock (_syncRoot)
				StopStreams(_runningStreams);
		}

		public void FullStartReceivingFrames()
		{
			lock (_syncRoot)
				UpdateStreams();
		}

		/// <summary>
		/// Where the channel's own events come from: each event it passes on goes to the event queues like a
		/// system event.
		/// </summary>
		public EventReceiver EventReceiver
		{
			get { return _eventReceiver; }
			set
			{
				lock (_eventQueues)
				{
					if (_eventReceiver != null)
						_eventReceiver.ChannelEventCame -= EventReceiverOnChannelEventCame;
					_eventReceiver = value;
					if (_eventReceiver != null)
						_eventReceiver.ChannelEventCame += EventReceiverOnChannelEventCame;
				}
			}
		}

		public void AttachEventQueue(Guid subscrId, IQueueWriter<CoreEvent> queue)
		{
			if (queue == null)
				throw new ArgumentNullException(nameof(queue));
			lock (_eventQueues)
			{
				_eventQueues[subscrId] = queue;
				_eventTypeFilters.Remove(subscrId);
			}
		}

		/// <summary>A queue that gets only the events of one type (the raw event's type GUID, as the event descriptions key it).</summary>
		public void AttachEventQueue(Guid subscrId, IQueueWriter<CoreEvent> queue, Guid eventTypeId)
		{
			AttachEventQueue(subscrId, queue);
			lock (_eventQueues)
				_eventTypeFilters[subscrId] = eventTypeId;
		}

		public void DetachEventQueue(Guid subscrId)
		{
			lock (_eventQueues)
			{
				_eventQueues.Remove(subscrId);
				_eventTypeFilters.Remove(subscrId);
			}
		}

		public void StartEventsProcessing()
		{
			lock (_eventQueues)
				_isEventsProcessing = true;
			RunCameraBuiltInAnalysts(true);
		}

		public void StopEventsProcessing()
		{
			lock (_eventQueues)
				_isEventsProcessing = false;
			RunCameraBuiltInAnalysts(false);
		}

		/// <summary>
		/// Starts (or stops) on the camera service each of the camera's own analysts the channel's settings switch on
		/// and the device type registers (its AnalystTypes); their events come out with the camera service's other
		/// stream events (CameraStreamProvider.NewRawEvent).
		/// </summary>
		private void RunCameraBuiltInAnalysts(bool start)
		{
			var provider = _cameraService as CameraStreamProvider;
			var enabled = provider == null || ChDef == null ? null : ChDef.ExtractConnectionParameters().EnabledCameraBuiltInAnalystsSettings;
			if (enabled == null)
				return;
			foreach (var settings in enabled)
			{
				if (!provider.AnalystTypes.ContainsKey(settings.Id))
					continue;
				try
				{
					if (start)
						provider.StartCameraBuiltInAnalyst(settings.Id);
					else
						provider.StopCameraBuiltInAnalyst(settings.Id);
				}
				catch (Exception ex)
				{
					LoggerFactory.LogException(ex, string.Format("Channel {0}: camera analyst {1} could not be {2}", ChannelId, settings.Id, start ? "started" : "stopped"));
				}
			}
		}

		/// <summary>
		/// Hands a system event to every attached event queue while events processing runs.
		/// </summary>
		public void DistributeSystemEvent(CoreEvent coreEvent)
		{
			lock (_eventQueues)
			{
				if (!_isEventsProcessing)
					return;
				if (coreEvent.ChannelId == ChannelId)
					coreEvent.ChannelState = State.GetCopy();
				foreach (var pair in _eventQueues)
					if (!pair.Value.IsDisposed && (!_eventTypeFilters.TryGetValue(pair.Key, out var eventTypeId) || eventTypeId == coreEvent.RawEvent?.GetType().GUID))
						pair.Value.Enqueue(coreEvent);
			}
		}

		private void EventReceiverOnChannelEventCame(object sender, NewChannelEventEventArgs e)
		{
			DistributeSystemEvent(e.ChEvent);
			// The channel's own events also go to its event processors (two-factor verification pairs them with theirs).
			List<EventProcessor> processors;
			lock (_eventProcessors)
				processors = _runningEventProcessors.Values.ToList();
			foreach (var processor in processors)
				processor.ReceiveChannelEvent(e.ChEvent.RawEvent);
		}

		/// <summary>
		/// An event the camera service's streams raised (the camera's alarms, motion, inputs, tampering, its own
		/// analysts' results) becomes the channel's event as the channel's motion events do (ChannelAnalyser.
		/// GenerateMotionEvent: the system initiator, no category) and goes on as its EventReceiver's events do.
		/// </summary>
		private void CameraServiceOnNewRawEvent(object sender, NewEventEventArgs e)
		{
			if (e.Event == null || _isDisposed || sender != _cameraService)
				return;
			EventReceiverOnChannelEventCame(this, new NewChannelEventEventArgs(CoreEvent.CreateChannelEvent(ChannelId, e.Event,
				InitiatorProvider.GetInitiator(SystemInitiatorTypes.System), EventCategories.None)));
		}

		/// <summary>
		/// Stops the streams, lets go of the camera service (Release) and of every attached queue.
		/// </summary>
		public void Dispose()
		{
			lock (_syncRoot)
			{
				if (_isDisposed)
					return;
				_isDisposed = true;
				StopStreams(_runningStreams);
				if (_cameraService != null)
				{
					_cameraService.NewRawFrame -= CameraServiceOnNewRawFrame;
					if (_cameraService is CameraStreamProvider provider)
						provider.NewRawEvent -= CameraServiceOnNewRawEvent;
					_cameraService.Release();
				}
				_frameQueues.Clear();
				_cages.Clear();
			}
			lock (_eventQueues)
			{
				_isEventsProcessing = false;
				_eventQueues.Clear();
				if (_eventReceiver != null)
					_eventReceiver.ChannelEventCame -= EventReceiverOnChannelEventCame;
			}
			DetachNotActiveEventProcessors(null);
		}

		/// <summary>
		/// Runs on the camera service the streams that are wanted (started or, with auto start, subscribed to) and
		/// not disabled, and stops the others.
		/// </summary>
		private void UpdateStreams()
		{
			if (_cameraService == null || _isDisposed)
				return;
			ChannelStreamTypes subscribed = 0;
			foreach (var streamType in _frameQueues.Keys)
				subscribed |= streamType;
			var wanted = (_startedStreams | (subscribed & ~_noAutoStartStreams)) & ~_disabledStreams;
			StopStreams(_runningStreams & ~wanted);
			foreach (var streamType in SingleTypes(wanted & ~_runningStreams))
			{
				_cameraService.StartStream(streamType);
				_runningStreams |= streamType;
			}
		}

		private void StopStreams(ChannelStreamTypes streamTypes)
		{
			foreach (var streamType in SingleTypes(streamTypes & _runningStreams))
			{
				_runningStreams &= ~streamType;
				State.SetStreamState(streamType, StreamState.Offline);
				_cages.Remove(streamType);
				_cameraService.StopStream(streamType);
			}
		}

		private static IEnumerable<ChannelStreamTypes> SingleTypes(ChannelStreamTypes streamTypes)
		{
			for (var bit = 1L; bit != 0 && bit <= (long)streamTypes; bit <<= 1)
				if (((long)streamTypes & bit) != 0)
					yield return (ChannelStreamTypes)bit;
		}

		private void CameraServiceOnNewRawFrame(object sender, NewRawFrameEventArgs e)
		{
			if (e.Frame == null)
				return;
			FrameRef frameRef;
			List<IQueueWriter<FrameRef>> queues;
			lock (_syncRoot)
			{
				if (_isDisposed || sender != _cameraService || (_disabledStreams & e.StreamType) != 0)
					return;
				var wrapper = new RawFrameWrapper(e.Frame) { ReceivedTime = DateTime.UtcNow };
				State.SetStreamState(e.StreamType, StreamState.Online);
				ChannelAnalyser.CountReceivedFrame();
				ChannelStatisticsCollector.ForChannel(ChannelId).AddFrame(e.StreamType, wrapper.ReceivedTime, e.Frame.Length, !wrapper.IsPFrame);
				frameRef = MakeFrameRef(e.StreamType, wrapper);
				if (frameRef == null)
				{
					ChannelAnalyser.CountDroppedFrame();
					return;
				}
				queues = _frameQueues.Where(pair => (pair.Key & e.StreamType) != 0)
					.SelectMany(pair => pair.Value.Values)
					.Select(subscriber => subscriber.Queue)
					.Distinct()
					.ToList();
			}
			using (frameRef)
			{
				foreach (var queue in queues)
					if (!queue.IsDisposed)
					{
						queue.Enqueue(frameRef.GetCopy());
						ChannelAnalyser.CountQueuedFrame();
					}
			}
		}

		/// <summary>
		/// Numbers the frame in its stream's sequence and, with caging on, puts it in the stream's cage: an
		/// independent frame starts the cage anew, a dependent one goes out with the cage before it. Returns null for
		/// a dependent frame that has nothing to depend on when caging did not start at once.
		/// </summary>
		private FrameRef MakeFrameRef(ChannelStreamTypes streamType, RawFrameWrapper frame)
		{
			if (!_cages.TryGetValue(streamType, out var cage))
				_cages[streamType] = cage = new StreamCage();
			var isDependent = frame.IsPFrame;
			if (isDependent && cage.Frames.Count == 0 && _isFrameCagingEnabled && !_startCagingIt)
				return null;
			frame.Id = new FrameId { SeqId = cage.SeqId, NumInSeq = cage.NextNum++ };
			if (isDependent && cage.Last != null)
				frame.PrevFrameId = cage.Last.Id;
			cage.Last = frame;
			if (!_isFrameCagingEnabled)
				return new FrameRef(frame, ChannelId);
			if (!isDependent)
				cage.Frames.Clear();
			frame.DependenciesCount = cage.Frames.Count;
			cage.Frames.Add(frame);
			return new FrameRef(cage.Frames.ToArray(), ChannelId);
		}

		private sealed class FrameSubscriber
		{
			public FrameSubscriber(IQueueWriter<FrameRef> queue)
			{
				Queue = queue;
				AttachTime = DateTime.UtcNow;
			}

			public IQueueWriter<FrameRef> Queue { get; }

			public DateTime AttachTime { get; }
		}

		private sealed class StreamCage
		{
			public readonly Guid SeqId = Guid.NewGuid();

			public readonly List<RawFrameWrapper> Frames = new List<RawFrameWrapper>();

			public long NextNum;

			public RawFrameWrapper Last;
		}
	}
}
