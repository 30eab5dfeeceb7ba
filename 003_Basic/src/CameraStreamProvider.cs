/*
 * Maps each channel stream type to a stream object built by reflection from StreamClasses, starts,
 * shares and stops those objects under _syncRoot, and republishes their frames and events through
 * NewRawFrame and NewRawEvent after channel and feature filtering. StartStream reuses a stream
 * already active in this provider when the class matches; for FrameSourceDevice subclasses it also
 * reuses a process-wide, reference-counted entry in _sharedStreams keyed by device address.
 * StopStream releases the underlying object only when no other stream type still points at it.
 * Built-in analyst streams are kept apart, per analyst id, and feed only events. StreamClasses
 * must be filled in before any stream is started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.CameraAnalytics;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.IpDevices.IO;
using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;
using Basic.Exceptions;
using Basic.Utils.Memory;

/// <summary>
///   Базовый класс, реализует основные функции ICameraServiceProvider
/// </summary>
public class CameraStreamProvider : CameraBuiltInAnalystServiceProvider, ICameraServiceProvider
{

	#region Поля.

	/// <summary>
	///   Контроллер PTZ
	/// </summary>
	public IPtzController PtzController;

	/// <summary>
	///   Контроллер цифровых входов-выходов
	/// </summary>
	public IDigitalOutputsController DigitalOutputsController;

	/// <summary>
	///   Контроллер настроек устройства
	/// </summary>
	public CapabilitiesProvider CapabilitiesSource;

	/// <summary>
	///  Контроллер архива устройства
	/// </summary>
	public IArchiveProvider AnalystControllerSource;

	#endregion Поля.

	/// <summary>
	///   Настройки подключения
	/// </summary>
	protected readonly ConnectionParameters ConParams;

	/// <summary>
	///   Настройки подпотоков
	/// </summary>
	protected readonly SubStreamParameters[] SubParams;

	/// <summary>
	/// Created on first use by GetDeviceArchiveController or by CreateStream for archive stream
	/// types, so both paths share one instance.
	/// </summary>
	private DeviceArchiveController _deviceArchiveController;

	/// <summary>
	/// Maps each stream type to the CameraStreamBase subclass that serves it. The constructor adds
	/// every enum value with null, and a type left null is silently skipped by StartStream. When
	/// several keys map to one class, one instance can serve all of them.
	/// </summary>
	public Dictionary<ChannelStreamTypes, Type> StreamClasses = new Dictionary<ChannelStreamTypes, Type>();

	/// <summary>
	///   Lock-объект.
	/// </summary>
	private readonly object _syncRoot = new object();

	/// <summary>
	///   Запущенные потоки.
	/// </summary>
	private readonly Dictionary<ChannelStreamTypes, CameraStreamBase>
		_activeStreams = new Dictionary<ChannelStreamTypes, CameraStreamBase>();

	/// <summary>
	/// Analyst id to stream class instantiated by StartCameraBuiltInAnalyst; Release calls
	/// StopCameraBuiltInAnalyst for every key here.
	/// </summary>
	public readonly Dictionary<Guid, Type> AnalystTypes = new Dictionary<Guid, Type>();

	/// <summary>
	///   Запущенные потоки для СВА.
	/// </summary>
	private readonly Dictionary<Guid, CameraStreamBase>
		_analystStreams = new Dictionary<Guid, CameraStreamBase>();

	/// <summary>
	/// Both dictionaries get every enum value as a key with null, so the indexers used elsewhere
	/// never miss on a single enum value; null means not active or not served. A combined flag
	/// value that is not itself an enum member is not a key, and the indexers would throw
	/// KeyNotFoundException.
	/// </summary>
	public CameraStreamProvider(ConnectionParameters conParams, SubStreamParameters[] subParams)
	{
		ConParams = conParams;
		SubParams = subParams;
		foreach (ChannelStreamTypes channelStreamType in Enum.GetValues(typeof (ChannelStreamTypes)))
		{
			_activeStreams.Add(channelStreamType, null);
			StreamClasses.Add(channelStreamType, null);
		}
	}

	/// <summary>
	/// Отправляет raw звуковой фрейм на устройство.
	/// </summary>
	/// <param name="frame">Фрейм, который необходимо отправить</param>
	public void SendSound(RawSoundFrame frame)
	{
		lock (_syncRoot)
		{
			// AudioDirect is opened on demand. If no class is registered for it, StartStream
			// returns without creating anything and the frame is dropped.
			StartStream(ChannelStreamTypes.AudioDirect);
			if (_activeStreams[ChannelStreamTypes.AudioDirect] != null)
				_activeStreams[ChannelStreamTypes.AudioDirect].SendSound(frame);
		}
	}

	/// <summary>
	///   Обертка клиентсткого класса для контроллера PTZ
	/// </summary>
	/// <returns>Обертка для контроллера ptz</returns>
	public IPtzController GetPtzController()
	{
		// Returns null when PTZ is off. Otherwise it returns the assigned controller, or a new
		// wrapper on every call, because the wrapper is not cached.
		if (!ConParams.IsPTZ)
			return null;
		if (PtzController != null)
			return PtzController;
		return new PtzControllerWrapper(this);
	}

	/// <summary>
	///   Обертка клиентсткого класса для контроллера DigitalOutputs
	/// </summary>
	/// <returns>Обертка для контроллера DigitalOutputs</returns>
	public IDigitalOutputsController GetDigitalOutputsController()
	{
		// Same pattern as GetPtzController, gated by IsIOProcessingOn, with a new wrapper on each
		// call.
		if (!ConParams.IsIOProcessingOn)
			return null;
		if (DigitalOutputsController != null)
			return DigitalOutputsController;
		return new DigitalOutputsControllerWrapper(this);
	}

	/// <summary>
	///   Обертка клиентсткого класса для контроллера DeviceArchive
	/// </summary>
	public IDeviceArchiveController GetDeviceArchiveController()
	{
		// Cached after the first call; CreateStream fills the same field for archive streams.
		return _deviceArchiveController ?? (_deviceArchiveController = new DeviceArchiveController(this));
	}

	/// <summary>
	///   Обработка нового кадра.
	/// </summary>
	private void RaiseNewRawFrame(ChannelStreamTypes streamType, Gardalor.Frames.RawFrame frame)
	{
		// Copying the delegate first means a handler removed between the null check and the call
		// cannot cause a NullReferenceException.
		var handler = NewRawFrame;
		if (handler != null) handler(this, new NewRawFrameEventArgs(streamType, frame));
	}

	/// <summary>
	///   Обработка нового события. Добавляется к событиию устройства.
	/// </summary>
	private void RaiseNewEvent(RawEvent deviceEvent)
	{
		var eventHandler = NewRawEvent;
		if (eventHandler != null) eventHandler(this, new NewEventEventArgs(deviceEvent));
	}

	/// <summary>
	///   Начать получение настроек устройства.
	/// </summary>
	/// <param name="callback">Обработчик событий</param>
	/// <param name="state">Доп. информация</param>
	public IAsyncResult BeginGetCapabilities(AsyncCallback callback, object state)
	{
		// Capabilities work only when CapabilitiesSource has been assigned; both Begin and End
		// throw NotSupportedException otherwise.
		if (CapabilitiesSource == null)
			throw new NotSupportedException();
		return CapabilitiesSource.BeginGetCapabilities(callback, state);
	}

	/// <summary>
	///   Закончить получение настроек устройства.
	/// </summary>
	/// <param name="asyncResult">Массив, полученный из Begin метода</param>
	public DeviceCapabilities EndGetCapabilities(IAsyncResult asyncResult)
	{
		if (CapabilitiesSource == null)
			throw new NotSupportedException();
		return CapabilitiesSource.EndGetCapabilities(asyncResult);
	}

	/// <summary>
	///   Вызывается при появлении нового кадра. Только для типов потоков ImageJpeg, AVC, MJPEG
	/// </summary>
	public event NewRawFrameEventHandler NewRawFrame;

	/// <summary>
	///   Вызывается при появлении нового события.
	/// </summary>
	public event NewRawEventHandler NewRawEvent;

	/// <summary>
	///   Проверка активности потока.
	/// </summary>
	public bool IsStreamActive(ChannelStreamTypes streamType)
	{
		lock (_syncRoot)
			return _activeStreams[streamType] != null;
	}

	public CameraStreamBase GetStream(ChannelStreamTypes streamType)
	{
		lock (_syncRoot)
			return _activeStreams[streamType];
	}

	/// <summary>
	/// A class whose constructor takes the whole SubStreamParameters array serves every sub-stream
	/// itself, so it needs its own stream. For a secondary type, the result is true only when all
	/// secondary keys map to exactly one distinct class (a null counts as a class here) and that
	/// class differs from the primary counterpart's. Example: secondaries all map to B and the
	/// primary maps to A, giving true; if the primary also maps to B, the result is false.
	/// </summary>
	protected virtual bool NeedsDedicatedStream(ChannelStreamTypes streamType)
	{
		if (StreamClasses[streamType].GetConstructors().Any(x => x.GetParameters().Any(y => y.ParameterType == typeof (SubStreamParameters[]))))
			return true;
		if (!streamType.IsSecondaryStreamGroup())
			return false;
		if (StreamClasses.Where(x => x.Key.IsSecondaryStreamGroup()).Select(x => x.Value).Distinct().Count() != 1)
			return false;
		var primaryType = streamType.ToPrimaryChannelStreamType();
		if (StreamClasses[streamType] == StreamClasses[primaryType])
			return false;
		return true;
	}

	/// <summary>
	/// ORs together every key whose class is streamClass, so the created stream knows all the types
	/// it serves. Example: keys K1 and K2 both mapped to C give K1|K2; keys with a null class never
	/// match.
	/// </summary>
	protected ChannelStreamTypes GetStreamTypesFor(Type streamClass)
	{
		var result = ChannelStreamTypes.None;

		foreach (var f in StreamClasses)
		{
			if (f.Value == streamClass)
				result |= f.Key;
		}

		return result;
	}

	/// <summary>
	/// Picks the constructor arguments by checking whether the class accepts a SubStreamParameters
	/// array. The stream is only constructed here; StartStream calls StartSessionInternal on it.
	/// </summary>
	public virtual CameraStreamBase CreateStream(Type streamClass, ChannelStreamTypes streamType)
	{
		var channelStreamType = streamType;

		CameraStreamBase chainingRealTimeFrameProvider;

		// Archive types pass the archive controller's play parameters, with SubParams added when
		// the class accepts the array.
		if ((channelStreamType & ChannelStreamTypes.ArchiveMask) > 0)
		{
			var deviceArchiveController = _deviceArchiveController ?? (_deviceArchiveController = new DeviceArchiveController(this));
			//Для каждого класса архива будет своя передача дополнительных параметров. В каждом классе метод GetPlayParameters возвращает свой тип.
			if (!streamClass.GetConstructors().Any(x => x.GetParameters().Any(y => y.ParameterType == typeof (SubStreamParameters[]))))
				chainingRealTimeFrameProvider = (CameraStreamBase)Activator.CreateInstance(streamClass, ConParams, deviceArchiveController.GetPlayParameters());
			else
				chainingRealTimeFrameProvider = (CameraStreamBase)Activator.CreateInstance(streamClass, ConParams, deviceArchiveController.GetPlayParameters(), SubParams);
		}
		else if (streamClass.GetConstructors().Any(x => x.GetParameters().Any(y => y.ParameterType == typeof (SubStreamParameters[]))))
			chainingRealTimeFrameProvider = (CameraStreamBase)Activator.CreateInstance(streamClass, ConParams, SubParams);
		else
		{
			// Live types without an array constructor get the single entry whose StreamType equals
			// ToStreamType(); when none exists, ConnectionException is thrown and no stream is
			// created.
			var activeStreamParameters = SubParams.FirstOrDefault(x => x.StreamType == channelStreamType.ToStreamType());
			if (activeStreamParameters == null)
				throw new ConnectionException(string.Format("Для потока {0} не заданы SubStreamParams", channelStreamType));
			else
				chainingRealTimeFrameProvider = (CameraStreamBase)Activator.CreateInstance(streamClass, ConParams, activeStreamParameters);
		}

		//Инициализация потоков, работающих с UDP
		if (channelStreamType == ChannelStreamTypes.AudioDirect)
			chainingRealTimeFrameProvider.SwitchToFastRetry();

		// Set from the whole mapping, not only from streamType, so one instance reports every key
		// it can serve.
		chainingRealTimeFrameProvider.StreamTypes = GetStreamTypesFor(streamClass);

		return chainingRealTimeFrameProvider;
	}

	public void StartStream(ChannelStreamTypes channelStreamType)
	{
		lock (_syncRoot)
		{
			// Starting an already active type is a no-op, so repeated calls such as those from
			// SendSound are cheap.
			if (_activeStreams[channelStreamType] != null) return;

			Type serviceType = StreamClasses[channelStreamType];
			if (serviceType == null) return;

			bool isGroupStream = channelStreamType.IsPrimaryStreamGroup() || channelStreamType.IsSecondaryStreamGroup();
			bool needsDedicated = NeedsDedicatedStream(channelStreamType);
			bool created;
			CameraStreamBase stream;

			// Non-group or dedicated types reuse any active stream of the same class. Group types
			// below must also match the ToStreamType() value, so that a class serving two distinct
			// stream types is not merged across them.
			if (!isGroupStream || needsDedicated)
			{
				var candidates = _activeStreams.Where(a => a.Value != null && serviceType == StreamClasses[a.Key]);

				var first = candidates.FirstOrDefault();

				// With no candidate, FirstOrDefault yields a default pair whose Value is null, so
				// this null check covers the empty case.
				var existing = first.Value;
				if (existing != null)
				{
					_activeStreams[channelStreamType] = existing;
					return;
				}
			}
			else
			{
				var candidates = _activeStreams.Where(x => x.Value != null && channelStreamType.ToStreamType() == x.Key.ToStreamType() && serviceType == StreamClasses[x.Key]);

				var first = candidates.FirstOrDefault();

				var existing = first.Value;
				if (existing != null)
				{
					_activeStreams[channelStreamType] = existing;
					return;
				}

			}

			// Использование одного потока для видеоархива и трансляции
			created = false;
			// FrameSourceDevice subclasses are shared with other providers through the static
			// _sharedStreams. Locking the dictionary itself is needed because _syncRoot only
			// guards this instance.
			if (serviceType.IsSubclassOf(typeof(FrameSourceDevice)))
			{
				lock (_sharedStreams)
				{
					// Формирование уникального идентификатора
					var key = GetSharedStreamKey(channelStreamType);
					SmartReference<CameraStreamBase> reference;
					// The first provider for a key creates and starts the stream. Later providers
					// add a subscriber and take the stream already running, so
					// StartSessionInternal is not called twice.
					if (!_sharedStreams.TryGetValue(key, out reference))
					{
						stream = CreateStream(serviceType, channelStreamType);
						created = true;
						_sharedStreams.Add(key, new SmartReference<CameraStreamBase>(stream));
					}
					else
					{
						stream = reference.Object;
						reference.AddSubscriber();
					}
				}
			}
			else
			{
				stream = CreateStream(serviceType, channelStreamType);
				created = true;
			}

			_activeStreams[channelStreamType] = stream;

			// Reuse via _activeStreams returned earlier, so handlers are attached once for each
			// new binding of a stream object to this provider.
			stream.RawFrameReceived += OnStreamRawFrame;
			stream.EventReceived += OnStreamEvent;
			if (created)
				stream.StartSessionInternal();
		}
	}

	private void OnStreamRawFrame(object sender, NewRawFrameEventArgs e)
	{
		if (!IsFrameAccepted(e))
			return;

		// A secondary-group frame goes out once for every secondary key bound to the sender. The
		// keys are collected under the lock, and the events are raised outside it, so subscribers
		// do not run while holding _syncRoot.
		if (e.StreamType.IsSecondaryStreamGroup())
		{
			var streamTypes = new List<ChannelStreamTypes>();
			lock (_syncRoot)
			{
				foreach (var f in _activeStreams.Where(x => x.Key.IsSecondaryStreamGroup() && sender == (object)x.Value))
				{
					streamTypes.Add(f.Key);
				}
			}
			foreach (var streamType in streamTypes)
				RaiseNewRawFrame(streamType, e.Frame);
		}
		else if (_activeStreams[e.StreamType] != null)
			RaiseNewRawFrame(e.StreamType, e.Frame);
	}

	/// <summary>
	/// For a single-channel, non-panoramic connection, only index 0 passes. For a multi-channel
	/// server, only ChannelNum - 1 passes (for example, ChannelNum 3 accepts only index 2). In
	/// area-number panoramic mode, the index must also equal AreaNumber - 1. Other panoramic modes
	/// on a single-channel connection accept any index.
	/// </summary>
	private bool IsChannelAccepted(int channelIndex)
	{
		if (!ConParams.IsMultiChannelServer && ConParams.PanoramicMode == null)
		{
			if (channelIndex != 0)
				return false;
		}
		else
		{
			if (ConParams.IsMultiChannelServer && channelIndex != ConParams.ChannelNum - 1)
				return false;
			var areaMode = ConParams.PanoramicMode as PanoramicModeAreaNumber;
			// ReSharper disable once CompareNonConstrainedGenericWithNull
			if (areaMode != null && channelIndex != areaMode.AreaNumber - 1)
				return false;
		}
		return true;
	}

	private bool IsFrameAccepted(NewRawFrameEventArgs e)
	{
		var channelArgs = e as ChannelRawFrameEventArgs;
		// Frames that carry no channel index are always accepted.
		return channelArgs == null || IsChannelAccepted(channelArgs.ChannelIndex);
	}

	private bool IsEventAccepted(NewEventEventArgs e)
	{
		// Предварительная проверка, для исключения из поставки функционала отключения МД
		if (e.Event is MotionDetectedDeviceEvent || e.Event is NoMotionDetectedDeviceEvent)
		{
			if (!ConParams.IsCamMDEnabled)
				return false;
		}
		if (e.Event is InputSignalLevelChangedDeviceEvent)
		{
			if (!ConParams.IsIOProcessingOn)
				return false;
		}
		var channelArgs = e as ChannelEventArgs;
		return channelArgs == null || IsChannelAccepted(channelArgs.ChannelIndex);
	}

	private void OnStreamEvent(object sender, NewEventEventArgs e)
	{
		// Предварительная проверка, для исключения из поставки функционала отключения МД
		if (!IsEventAccepted(e))
			return;

		var streamEvent = e.Event as StreamTypeRelatedDeviceEvent;
		// A stream-related event with an empty mask gets the OR of every key currently bound to
		// the sender. For example, a stream serving two keys stamps both onto the event.
		if (streamEvent != null && streamEvent.StreamTypesMask == ChannelStreamTypes.None)
		{
			var mask = ChannelStreamTypes.None;
			foreach (ChannelStreamTypes channelStreamType in Enum.GetValues(typeof (ChannelStreamTypes)))
				if ((object)_activeStreams[channelStreamType] == sender)
					mask |= channelStreamType;
			streamEvent.StreamTypesMask = mask;
		}

		RaiseNewEvent(e.Event);
	}

	/// <summary>
	/// Dedicated streams are keyed by address alone, so one device stream serves every sub-stream.
	/// Other streams get ToStreamType() appended, so providers on the same address share one stream
	/// per stream type.
	/// </summary>
	private string GetSharedStreamKey(ChannelStreamTypes streamType)
	{
		var key = ConParams.Address;
		if (!NeedsDedicatedStream(streamType))
			key += streamType.ToStreamType();
		return key;
	}

	/// <summary>
	/// For shared classes, one subscriber is removed: at zero, the key leaves _sharedStreams;
	/// otherwise, this provider's handlers are detached. Classes that are not shared are disposed
	/// directly. StopStream calls this only when no other key of this provider still uses the
	/// object.
	/// </summary>
	private void ReleaseStream(ChannelStreamTypes streamType)
	{
		if (StreamClasses[streamType].IsSubclassOf(typeof(FrameSourceDevice)))
		{
			lock (_sharedStreams)
			{
				var key = GetSharedStreamKey(streamType);
				SmartReference<CameraStreamBase> reference;
				if (_sharedStreams.TryGetValue(key, out reference))
				{
					if (reference.RemoveSubscriber() == 0)
					{
						_sharedStreams.Remove(key);
					}
					else
					{
						reference.Object.RawFrameReceived -= OnStreamRawFrame;
						reference.Object.EventReceived -= OnStreamEvent;
					}
				}
			}
		}
		else
			_activeStreams[streamType].Dispose();
	}

	/// <summary>
	///   Остановка потока.
	/// </summary>
	public void StopStream(ChannelStreamTypes channelStreamType)
	{
		lock (_syncRoot)
		{
			var stream = _activeStreams[channelStreamType];
			if (stream == null)
				return;

			// Если такой сервис уже есть, не выгружаем его
			// Например стоп видеоархива в случае деактивации трансляции
			var isShared = false;
			// The same instance may be bound to several keys (for example, archive and live view),
			// so stopping one key only clears its slot while another still uses it.
			foreach (ChannelStreamTypes otherStreamType in Enum.GetValues(typeof (ChannelStreamTypes)))
			{
				if (otherStreamType != channelStreamType && _activeStreams[otherStreamType] != null && _activeStreams[otherStreamType] == stream)
				{
					isShared = true;
					break;
				}
			}
			if (!isShared)
				ReleaseStream(channelStreamType);

			_activeStreams[channelStreamType] = null;
		}
	}

	public void Release()
	{
		lock (_syncRoot)
		{
			// StopStream takes _syncRoot again on the same thread; Monitor locks are reentrant, so
			// this nesting does not block.
			foreach (ChannelStreamTypes channelStreamType in Enum.GetValues(typeof (ChannelStreamTypes)))
				StopStream(channelStreamType);
			foreach (var pair in AnalystTypes)
				StopCameraBuiltInAnalyst(pair.Key);
		}
	}

	/// <summary>
	/// Используется в :CameraAnalystProvider.StartCameraAnalyst
	/// </summary>
	public override void StartCameraBuiltInAnalyst(Guid analystId)
	{
		// Только основной поток, т.к. этого достаточно для работы СВА
		Type streamType;
		// An unregistered or null analyst type is logged and ignored; an analyst that is already
		// running makes this call a no-op.
		if (!AnalystTypes.TryGetValue(analystId, out streamType) || streamType == null)
		{
			LogFacade.LogErrorMessage(string.Format("Couldn't start camera analyst {0} - no such analyst registered", analystId));
			return;
		}

		if (_analystStreams.ContainsKey(analystId))
			return;

		// Built with only the first SubParams entry, so SubParams must be non-empty. Only events
		// are subscribed, and the stream starts right away.
		var analystStream = (CameraStreamBase)Activator.CreateInstance(streamType, ConParams, SubParams[0]);
		_analystStreams[analystId] = analystStream;

		analystStream.EventReceived += OnStreamEvent;
		analystStream.StartSessionInternal();
		LogFacade.LogInformation(string.Format("Started camera analyst stream. СameraAnalystId = {0}; ChannelId = {1}", analystId, analystStream.ConParams.Id));
	}

	/// <summary>
	/// Используется в :CameraAnalystProvider.StopCameraAnalyst
	/// </summary>
	public override void StopCameraBuiltInAnalyst(Guid analystId)
	{
		CameraStreamBase analystStream;
		if (!_analystStreams.TryGetValue(analystId, out analystStream))
		{
			LogFacade.LogErrorMessage(string.Format("Couldn't stop camera analyst {0} - such analyst not started", analystId));
			return;
		}

		// Removed from the map before disposal, so a second stop for the same id only logs an
		// error.
		_analystStreams.Remove(analystId);

		analystStream.EventReceived -= OnStreamEvent;
		analystStream.Dispose();
		LogFacade.LogInformation(string.Format("Stopped camera analyst stream. СameraAnalystId = {0}; ChannelId = {1}", analystId, analystStream.ConParams.Id));
	}

	/// <summary>
	/// Static, so it is shared by every provider in the process; access is guarded by locking on
	/// the dictionary itself.
	/// </summary>
	private static readonly Dictionary<string, SmartReference<CameraStreamBase>> _sharedStreams = new Dictionary<string, SmartReference<CameraStreamBase>>();
}
