/*
 * Manages the streaming clients of one camera connection, one slot per stream type. StartStream
 * looks up the client class configured in StreamClasses. It then reuses a client already serving
 * another type, reuses a reference-counted client from a static table keyed by device address, or
 * builds a new one by reflection, and subscribes to its frames and events. Those frames and events
 * are filtered by channel index and connection settings and raised again as NewRawFrame and
 * NewDeviceEvent. syncRoot guards activeStreams, where several stream types may point at the same
 * client. StopStream and Release clear a slot and release the client only when no other slot still
 * refers to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.IpDevices.IO;
using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;
using Basic.Utils.Memory;

public class CameraServiceProvider : ICameraServiceProvider
{
	/// <summary>
	/// Connection settings passed to every client constructor and consulted for PTZ, IO,
	/// motion-detection and channel filtering.
	/// </summary>
	protected readonly ConnectionParameters ConParams;
	/// <summary>
	/// CreateStream hands index 0 to main-kind clients and index 1 to sub-kind clients, so sub
	/// streams need at least two entries.
	/// </summary>
	protected readonly SubStreamParameters[] SubParams;

	/// <summary>
	/// When set, GetPtzController returns this instead of building a new wrapper.
	/// </summary>
	public IPtzController PtzController;
	public IDigitalOutputsController DigitalOutputsController;
	public ICapabilitiesAsync CapabilitiesService;
	public IArchiveProvider AuxiliaryController;

	/// <summary>
	/// Created lazily by GetDeviceArchiveController or by CreateStream for mobile stream types;
	/// neither path locks.
	/// </summary>
	private DeviceArchiveController archiveController;
	private readonly object syncRoot = new object();
	/// <summary>
	/// Holds the client serving each stream type, or null; a client serving several types appears
	/// under each of them.
	/// </summary>
	private readonly Dictionary<ChannelStreamTypes, CameraStreamBase> activeStreams = new Dictionary<ChannelStreamTypes, CameraStreamBase>();
	/// <summary>
	/// Client class per stream type; a null entry means StartStream silently does nothing for that
	/// type.
	/// </summary>
	public Dictionary<ChannelStreamTypes, Type> StreamClasses = new Dictionary<ChannelStreamTypes, Type>();

	public CameraServiceProvider(ConnectionParameters conParams, SubStreamParameters[] subParams)
	{
		ConParams = conParams;
		SubParams = subParams;

		// Every enum value gets a null entry in both dictionaries, so indexing by any defined
		// value never throws a missing-key error.
		foreach (ChannelStreamTypes streamType in Enum.GetValues(typeof (ChannelStreamTypes)))
		{
			activeStreams.Add(streamType, null);
			StreamClasses.Add(streamType, null);
		}
	}

	/// <summary>
	/// Returns null for non-PTZ connections; without an assigned controller a new wrapper is built
	/// on every call, not cached.
	/// </summary>
	public IPtzController GetPtzController()
	{
		if (!ConParams.IsPTZ)
		{
			return null;
		}

		if (PtzController != null)
		{
			return PtzController;
		}

		return new PtzControllerWrapper(this);
	}

	public IDigitalOutputsController GetDigitalOutputsController()
	{
		if (!ConParams.IsIOProcessingOn)
		{
			return null;
		}

		if (DigitalOutputsController != null)
			return DigitalOutputsController;

		return new DigitalOutputsControllerWrapper(this);
	}

	public IDeviceArchiveController GetDeviceArchiveController()
	{
		return archiveController ?? (archiveController = new DeviceArchiveController(this));
	}

	public event NewRawFrameEventHandler NewRawFrame;
	private void OnNewRawFrame(ChannelStreamTypes streamType, Gardalor.Frames.RawFrame frame)
	{
		// Copying the delegate first keeps the null check and the call on the same handler list if
		// a subscriber detaches in between.
		var eh = NewRawFrame;
		if (eh != null)
		{
			eh(this, new NewRawFrameEventArgs(streamType, frame));
		}
	}

	public event NewRawEventHandler NewDeviceEvent;
	private void OnNewEvent(object evt)
	{
		var eh = NewDeviceEvent;
		if (eh != null)
		{
			eh(this, new NewEventEventArgs(evt));
		}
	}

	/// <summary>
	/// Starts the operation of getting device capabilities asynchronously. Throws <see cref="NotSupportedException"/> if the device cannot provide capabilities.
	/// </summary>
	/// <param name="callback">Callback method.</param>
	/// <param name="state">Custom object.</param>
	/// <returns>Interface for obtaining operation result.</returns>
	public IAsyncResult BeginGetCapabilities(AsyncCallback callback, object state)
	{
		if (CapabilitiesService == null)
		{
			throw new NotSupportedException();
		}
		return CapabilitiesService.BeginGetCapabilities(callback, state);
	}

	/// <summary>
	/// Returns device capabilities.
	/// </summary>
	/// <param name="asyncResult">Interface for obtaining operation result.</param>
	/// <returns>Device capabilities.</returns>
	/// <exception cref="NotSupportedException">If device can not provide capabilities.</exception>
	public DeviceCapabilities EndGetCapabilities(IAsyncResult asyncResult)
	{
		if (CapabilitiesService == null)
		{
			throw new NotSupportedException();
		}
		return CapabilitiesService.EndGetCapabilities(asyncResult);
	}

	public bool IsStreamActive(ChannelStreamTypes streamType)
	{
		lock (syncRoot)
		{
			return activeStreams[streamType] != null;
		}
	}

	public CameraStreamBase GetStream(ChannelStreamTypes streamType)
	{
		lock (syncRoot)
		{
			return activeStreams[streamType];
		}
	}

	/// <summary>
	/// SubView and SubAnalytics are the sub kind; every other type, including Audio, counts as
	/// Main.
	/// </summary>
	protected StreamTypes ToStreamKind(ChannelStreamTypes streamType)
	{
		switch (streamType)
		{
			case ChannelStreamTypes.SubAnalytics:
			case ChannelStreamTypes.SubView: return StreamTypes.Sub;
		}
		return StreamTypes.Main;
	}

	/// <summary>
	/// Only Analytics, SubAnalytics and MobileDisplay have a base type; any other value throws.
	/// </summary>
	protected ChannelStreamTypes ToBaseStreamType(ChannelStreamTypes streamType)
	{
		switch (streamType)
		{
			case ChannelStreamTypes.Analytics: return ChannelStreamTypes.Main;
			case ChannelStreamTypes.SubAnalytics: return ChannelStreamTypes.SubView;
			case ChannelStreamTypes.MobileDisplay: return ChannelStreamTypes.MobileSubDisplay;
		}
		throw new ArgumentOutOfRangeException("channelStreamType");
	}

	/// <summary>
	/// A type is shared when both analytics types use one class that differs from its base type's
	/// class, or when its class has a constructor taking the whole SubStreamParameters array.
	/// Example: Analytics and SubAnalytics mapped to A and Main mapped to M, so Analytics is shared
	/// because A is not M. The short-circuit keeps ToBaseStreamType from being reached for
	/// non-analytics types, and the class must be non-null.
	/// </summary>
	protected virtual bool IsSharedStreamType(ChannelStreamTypes streamType)
	{
		bool isAnalytics = (((int)streamType) & (((int)ChannelStreamTypes.Analytics) | ((int)ChannelStreamTypes.SubAnalytics))) != 0;

		var streamClass = StreamClasses[streamType];

		if (isAnalytics && StreamClasses[ChannelStreamTypes.Analytics] == StreamClasses[ChannelStreamTypes.SubAnalytics] && streamClass != StreamClasses[ToBaseStreamType(streamType)])
		{
			return true;
		}
		return streamClass.GetConstructors().Any(ctor => ctor.GetParameters().Any(param => param.ParameterType == typeof (SubStreamParameters[])));
	}

	/// <summary>
	/// ORs together every stream type mapped to the class, e.g. Main and Analytics both mapped to M
	/// give Main|Analytics.
	/// </summary>
	protected ChannelStreamTypes GetStreamTypesFor(Type streamClass)
	{
		ChannelStreamTypes result = 0;

		foreach (var pair in StreamClasses)
		{
			if (pair.Value == streamClass)
			{
				result |= pair.Key;
			}
		}

		return result;
	}

	///<summary>
	/// Creates a streaming client of the given type for the given stream types.
	///</summary>
	///<param name="streamClass">Type of the streaming client.</param>
	///<param name="streamTypes">Stream types the client is created for.</param>
	public virtual CameraStreamBase CreateStream(Type streamClass, ChannelStreamTypes streamTypes)
	{
		CameraStreamBase stream;

		if ((((int) streamTypes) & (((int) ChannelStreamTypes.MobileSubDisplay) | ((int) ChannelStreamTypes.MobileDisplay))) != 0)
		{
			var archive = archiveController ?? (archiveController = new DeviceArchiveController(this));

			if (!streamClass.GetConstructors().Any(ctor => ctor.GetParameters().Any(param => param.ParameterType == typeof (SubStreamParameters[]))))
			{
				stream = (CameraStreamBase) System.Activator.CreateInstance(streamClass, ConParams, archive.GetPlayParameters());
			}
			else
			{
				stream = (CameraStreamBase) System.Activator.CreateInstance(streamClass, ConParams, archive.GetPlayParameters(), SubParams);
			}
		}
		else
		{
			var isSubStream = (((int)streamTypes) & (((int)ChannelStreamTypes.SubView) | ((int)ChannelStreamTypes.SubAnalytics)))!=0;

			if (!streamClass.GetConstructors().Any(ctor => ctor.GetParameters().Any(param => param.ParameterType == typeof (SubStreamParameters[]))))
			{
				stream = (CameraStreamBase) System.Activator.CreateInstance(streamClass, ConParams, (isSubStream ? SubParams[1] : SubParams[0]));
			}
			else
			{
				stream = (CameraStreamBase) System.Activator.CreateInstance(streamClass, ConParams, SubParams);
			}
		}

		// Exact comparison: a mask that combines Audio with other flags does not switch the client
		// to audio output.
		if (streamTypes == ChannelStreamTypes.Audio)
		{
			stream.SetAudioOutputMode();
		}

		// The client learns every type its class is configured for, not just the one that
		// triggered creation.
		stream.ServedStreamTypes = GetStreamTypesFor(streamClass);
		return stream;
	}

	/// <summary>
	/// Must be called with a single stream type. An already filled slot or an unconfigured class
	/// makes the call a no-op.
	/// </summary>
	public void StartStream(ChannelStreamTypes channelStreamType)
	{
		lock (syncRoot)
		{
			if (activeStreams[channelStreamType]!=null) { return; }

			var streamClass = StreamClasses[channelStreamType];

			if (streamClass == null) { return; }

			bool isVideoStream = ((((int)channelStreamType) & (int)(ChannelStreamTypes.Main | ChannelStreamTypes.SubView | ChannelStreamTypes.Analytics | ChannelStreamTypes.SubAnalytics)) != 0);

			// Audio, mobile and shared video types reuse any active client of the same class,
			// regardless of main or sub kind.
			if (!isVideoStream || IsSharedStreamType(channelStreamType))
			{
				KeyValuePair<ChannelStreamTypes, CameraStreamBase> existing;

				if ((existing = activeStreams.FirstOrDefault(delegate(KeyValuePair<ChannelStreamTypes, CameraStreamBase> pair) { return pair.Value != null && StreamClasses[pair.Key] == streamClass; })).Value != null)
				{
					activeStreams[channelStreamType] = existing.Value;
					return;
				}
			}
			else
			{
				var streamKind = ToStreamKind(channelStreamType);

				// Sharing streams.

				KeyValuePair<ChannelStreamTypes, CameraStreamBase> existing;

				// Other video types reuse a client only if it has the same class and the same
				// kind, so Main and SubView mapped to one non-shared class get two separate
				// clients.
				if ((existing = activeStreams.FirstOrDefault(delegate(KeyValuePair<ChannelStreamTypes, CameraStreamBase> pair) { return pair.Value != null && streamKind == ToStreamKind(pair.Key) && StreamClasses[pair.Key] == streamClass; })).Value != null)
				{
					activeStreams[channelStreamType] = existing.Value;
					return;
				}
			}

			bool created = false;

			CameraStreamBase stream;
			// SharedVideoStream clients live in the static table, so providers for the same
			// address share one client. Lock order here is syncRoot, then sharedStreams.
			if (streamClass.IsSubclassOf(typeof (SharedVideoStream)))
			{
				lock (sharedStreams)
				{
					SmartReference<CameraStreamBase> reference;
					string key = GetSharedStreamKey(channelStreamType);
					if (!sharedStreams.TryGetValue(key, out reference))
					{
						stream = CreateStream(streamClass, channelStreamType);
						created = true;
						sharedStreams.Add(key, new SmartReference<CameraStreamBase>(stream));
					}
					else
					{
						stream = reference.Object;
						// A client taken from the table is counted as one more subscriber and is
						// not started again; only a freshly created client is started below.
						reference.AddSubscriber();
					}
				}
			}
			else
			{
				stream = CreateStream(streamClass, channelStreamType);
				created = true;
			}
			activeStreams[channelStreamType] = stream;
			// Handlers are attached only on this path, so a client reused through activeStreams
			// keeps a single subscription per provider.
			stream.NewRawFrame += StreamOnNewRawFrame;
			stream.NewEvent += StreamOnNewEvent;
			if (created)
			{
				stream.Start();
			}
		}
	}

	private static readonly Dictionary<string, SmartReference<CameraStreamBase>> sharedStreams = new Dictionary<string, SmartReference<CameraStreamBase>>();

	/// <summary>
	/// Passes a frame received from a streaming client to the subscribers.
	/// </summary>
	/// <param name="sender">The object firing an event, usually <see cref="T:CameraStreamBase" />.</param>
	/// <param name="e">The result of event firing.</param>
	private void StreamOnNewRawFrame(object sender, NewRawFrameEventArgs e)
	{
		// Since one streaming client may provide frames to multiple substreams, the firing object may be the streaming client or may be its substream.

		if (!ShouldForwardFrame(e))
		{
			return;
		}

		// One analytics client can serve both analytics types. The frame is raised once for each
		// analytics slot whose client is the sender, e.g. twice when Analytics and SubAnalytics
		// share it.
		if ((((int)e.StreamType) & (((int)ChannelStreamTypes.Analytics) | ((int)ChannelStreamTypes.SubAnalytics))) != 0)
		{
			List<ChannelStreamTypes> targets = new List<ChannelStreamTypes>();

			lock (syncRoot)
			{
				foreach (var pair in activeStreams.Where(delegate(KeyValuePair<ChannelStreamTypes, CameraStreamBase> candidate) { return (((int)candidate.Key) & (((int)ChannelStreamTypes.Analytics) | ((int)ChannelStreamTypes.SubAnalytics))) != 0 && sender == candidate.Value; }))
				{
					targets.Add(pair.Key);
				}
			}

			foreach (var target in targets)
			{
				// Raised outside the lock so subscriber code never runs while syncRoot is held.
				OnNewRawFrame(target, e.Frame);
			}
		}
		else
		{
			CameraStreamBase stream;

			lock (syncRoot)
			{
				stream = activeStreams[e.StreamType];
			}

			// Non-analytics frames pass whenever their slot is filled, without checking that the
			// slot holds the sender.
			if (stream != null)
			{
				OnNewRawFrame(e.StreamType, e.Frame);
			}
		}
	}

	/// <summary>
	/// Single-channel, non-panoramic connections accept only index 0. Otherwise a multi-channel
	/// server requires index ChannelNum - 1 (ChannelNum 3 accepts index 2), and an area-number
	/// panoramic mode also requires AreaNumber - 1; both checks can apply together.
	/// </summary>
	private bool IsOwnChannel(int channelIndex)
	{
		if (!ConParams.IsMultiChannelServer && ConParams.PanoramicMode == null)
		{
			if (channelIndex != 0)
			{
				return false;
			}
		}
		else
		{
			if (ConParams.IsMultiChannelServer && channelIndex != ConParams.ChannelNum - 1)
			{
				return false;
			}

			PanoramicModeAreaNumber area;
			if ((area = (ConParams.PanoramicMode as PanoramicModeAreaNumber)) != null)
			{
				if (channelIndex != area.AreaNumber - 1)
				{
					return false;
				}
			}
		}

		return true;
	}

	private bool ShouldForwardFrame(NewRawFrameEventArgs e)
	{
		var indexed = e as IndexedRawFrameEventArgs;

		// Frames carrying no channel index are always forwarded.
		return indexed == null || IsOwnChannel(indexed.ChannelIndex);
	}

	public void SendSound(RawSoundFrame frame)
	{
		lock (syncRoot)
		{
			// Starts the audio stream on first use; re-entering the Monitor lock inside
			// StartStream is allowed. Without a configured audio class the frame is dropped.
			StartStream(ChannelStreamTypes.Audio);
			if (activeStreams[ChannelStreamTypes.Audio] != null)
			{
				activeStreams[ChannelStreamTypes.Audio].PushSound(frame);
			}
		}
	}

	private bool ShouldForwardEvent(NewEventEventArgs e)
	{
		// Motion events are dropped when camera motion detection is off, and input level changes
		// when IO processing is off.
		if (e.Event is MotionDetectedDeviceEvent || e.Event is NoMotionDetectedDeviceEvent)
		{
			if (!ConParams.IsCamMDEnabled)
			{
				return false;
			}
		}

		if (e.Event is InputSignalLevelChangedDeviceEvent)
		{
			if (!ConParams.IsIOProcessingOn)
			{
				return false;
			}
		}

		var indexed = e as IndexedDeviceEventArgs;

		return indexed == null || IsOwnChannel(indexed.ChannelIndex);
	}

	private void StreamOnNewEvent(object sender, NewEventEventArgs e)
	{
		if (!ShouldForwardEvent(e))
		{
			return;
		}

		var related = e.Event as StreamTypeRelatedDeviceEvent;

		if (related != null)
		{
			// Setting an appropriate mask if it is not set.

			if (related.StreamTypesMask == ChannelStreamTypes.InvalidType)
			{
				ChannelStreamTypes msk = ChannelStreamTypes.InvalidType;

				lock (syncRoot)
				{
					foreach (var value in Enum.GetValues(typeof (ChannelStreamTypes)))
					{
						if (activeStreams[(ChannelStreamTypes) value] == sender)
						{
							msk |= (ChannelStreamTypes) value;
						}
					}
				}

				related.StreamTypesMask = msk;
			}
		}

		OnNewEvent(e.Event);
	}

	/// <summary>
	/// Shared types key on the address alone. Others append the kind name, e.g. Address plus
	/// "Main", so main and sub clients for one address stay separate.
	/// </summary>
	private string GetSharedStreamKey(ChannelStreamTypes streamType)
	{
		string key = ConParams.Address;

		if (!IsSharedStreamType(streamType))
		{
			key = key + ToStreamKind(streamType);
		}

		return key;
	}

	/// <summary>
	/// Caller must hold syncRoot; StreamClasses for the type must be non-null, which holds for any
	/// filled slot.
	/// </summary>
	private void ReleaseStreamClient(ChannelStreamTypes streamType)
	{
		if (StreamClasses[streamType].IsSubclassOf(typeof (SharedVideoStream)))
		{
			lock (sharedStreams)
			{
				string key = GetSharedStreamKey(streamType);

				SmartReference<CameraStreamBase> reference;
				if (
				    sharedStreams.TryGetValue(key, out reference)
				    )
				{
					// When the count reaches zero the table entry is removed. Otherwise only this
					// provider's handlers are detached, and other providers keep receiving from
					// the client.
					if (reference.RemoveSubscriber() == 0)
					{
						sharedStreams.Remove(key);
						return;
					}

					reference.Object.NewRawFrame -= StreamOnNewRawFrame;
					reference.Object.NewEvent -= StreamOnNewEvent;
				}
			}
		}
		else
		{
			// Non-shared clients are disposed directly.
			activeStreams[streamType].Dispose();
		}
	}

	/// <summary>
	/// Caller must hold syncRoot. The slot is cleared in every case, but the client is released
	/// only when no other slot refers to it.
	/// </summary>
	private void StopStreamInternal(ChannelStreamTypes streamType)
	{
		CameraStreamBase stream = activeStreams[streamType];

		if (stream == null)
		{
			return;
		}

		bool usedElsewhere = false;

		// Not stopping streaming client if it is used by other substream.
		foreach (ChannelStreamTypes other in Enum.GetValues(typeof (ChannelStreamTypes)))
		{
			if (other != streamType && activeStreams[other] != null && activeStreams[other] == stream)
			{
				usedElsewhere = true;
				break;
			}
		}

		if (!usedElsewhere)
		{
			ReleaseStreamClient(streamType);
		}

		activeStreams[streamType] = null;
	}

	/// <summary>
	/// Stops the stream unless its streaming client also provides PTZ or digital outputs.
	/// </summary>
	/// <param name="channelStreamType">Type of the stream to stop.</param>
	public void StopStream(ChannelStreamTypes channelStreamType)
	{
		lock (syncRoot)
		{
			// Clients acting as PTZ or digital-output factories stay running here; only Release
			// stops them.
			if (activeStreams[channelStreamType] is IPtzFactory || activeStreams[channelStreamType] is IDigitalOutputsFactory)
				return;
			StopStreamInternal(channelStreamType);
		}
	}

	public void Release()
	{
		lock (syncRoot)
		{
			// Slots sharing one client are cleared one by one, and the client is released when the
			// last of them is reached.
			foreach (ChannelStreamTypes streamType in Enum.GetValues(typeof (ChannelStreamTypes)))
			{
				StopStreamInternal(streamType);
			}
		}
	}
}
