/*
 * Connects the base tracker's frame pipeline to a native channel handle. CreateNativeHandle first
 * releases any earlier resources, then opens the native channel into _handle and builds a
 * TrackProcessor and a TrackerChannel on that handle. For each frame, ProcessDetection clears the
 * blob map and passes the detection info to the recognizer. The recognizer's ResultReady callback
 * keeps the latest result, refreshes the processor's settings and records blob IDs per motion
 * object index. ReportObjectLeft turns those IDs into blob tracks, and FlushRecognition sends the
 * kept result to the processor and raises RecognitionComplete.
 */
using System;
using System.Collections;
using Gardalor.Action_;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Gardalor.RealTimeFrameProviding;
using Command = Tracking.Common.Command;

public class NativeTracker : TrackerCoreBase
{
	private static readonly TimeSpan SettingsUpdateInterval = TimeSpan.FromMinutes(5.0);

	/// <summary>
	/// Checked once per process and then cached; the relative path is resolved against the current
	/// working directory.
	/// </summary>
	private static bool? _allTracksFileExists;

	/// <summary>
	/// Maps a motion object index to its uniqueBlobID. It is rebuilt from recognizer results
	/// between ProcessDetection calls.
	/// </summary>
	private readonly Hashtable _blobIdsByObjectIndex;

	private TrackerChannel _recognizer;

	private TrackProcessor _eventProcessor;

	private ChannelSettings _channelSettings;

	private readonly Guid _channelId;

	private DateTime _lastSettingsUpdate;

	public const int DefaultRecognitionInterval = 5;

	private GenerateEventDelegate _generateEvent;

	private readonly object _additionalOptions;

	private readonly TrackerType _trackerType;

	private RecogResult _prevRes;

	public event RecogResultHandler RecognitionComplete;

	/// <summary>
	/// Zero means no native channel is open; the methods that touch native state check this first.
	/// </summary>
	private nint _handle = System.IntPtr.Zero;

	public static bool AllTracksFileExists
	{
		get
		{
			if (!_allTracksFileExists.HasValue)
			{
				_allTracksFileExists = System.IO.File.Exists("AllTracks");
			}
			return _allTracksFileExists.Value;
		}
	}

	private void RecognizerRecognitionComplete(RecogResult res)
	{
		if (res == null)
		{
			_prevRes = null;
			return;
		}
		// res.Time is read as a Windows file time.
		DateTime resultTime = DateTime.FromFileTime(res.Time);
		// Settings are pushed at most once per five minutes of result time. With the last update
		// at 10:00, a result at 10:04 changes nothing and one at 10:05:01 refreshes. Because
		// CreateNativeHandle sets MinValue, the first result always refreshes.
		if (resultTime > _lastSettingsUpdate + SettingsUpdateInterval)
		{
			_eventProcessor.UpdateSettings(_channelSettings);
			_lastSettingsUpdate = resultTime;
		}
		if (res.Groups != null)
		{
			foreach (GroupDescriptionEx group in res.Groups)
			{
				// Indices of zero or below are ignored, and when an index repeats, the first blob
				// ID recorded is kept.
				if (group.Group.motionObjectIndex > 0 && !_blobIdsByObjectIndex.ContainsKey(group.Group.motionObjectIndex))
				{
					_blobIdsByObjectIndex.Add(group.Group.motionObjectIndex, group.Group.uniqueBlobID);
				}
			}
		}
		_prevRes = res;
	}

	public NativeTracker(GenerateEventDelegate generate, ChannelSettings settings, Guid channelID, object additionalOptions, TrackerType type)
	{
		base.IsShadowDetecting = true;
		base.FullAnalyzeFPS = 30.0;
		_trackerType = type;
		_blobIdsByObjectIndex = new Hashtable();
		_generateEvent += generate;
		_channelSettings = settings;
		_channelId = channelID;
		_additionalOptions = additionalOptions;
	}

	public void SetSettings(ChannelSettings settings)
	{
		_channelSettings = settings;
		if (_recognizer != null)
		{
			_recognizer.SetSettings(settings);
		}
	}

	protected override void ResetNativeState()
	{
		ChannelInterop.InitializeTracker();
	}

	protected override void ReleaseNativeHandle()
	{
		if (_handle != System.IntPtr.Zero)
		{
			NativeRcore.ClearChannelHandle(ref _handle);
		}
	}

	protected override void CreateNativeHandle()
	{
		try
		{
			// Releasing first means that recreating the handle closes the previous channel and
			// detaches the old processor and recognizer before new ones subscribe.
			ReleaseResources();
			ChannelOptions options = default(ChannelOptions);
			ChannelErrors channelErrors = NativeRcore.InitChannel(ref _handle, ref options);
			if (channelErrors != ChannelErrors.NoError)
			{
				// Any code other than NoError stops the method here, so the processor and
				// recognizer stay null after the release above.
				throw new System.ApplicationException();
			}
			_eventProcessor = new TrackProcessor(_channelSettings, _channelId, _additionalOptions);
			_eventProcessor.GenerateEvent += new GenerateEventDelegate(OnGenerateEvent);
			_lastSettingsUpdate = DateTime.MinValue;
			_recognizer = new TrackerChannel(_channelSettings, _handle, _trackerType);
			_recognizer.ResultReady += new RecogResultHandler(RecognizerRecognitionComplete);
		}
		catch
		{
			throw;
		}
	}

	protected override void ProcessDetection(ref DetectionInfo detectionInfo)
	{
		// The map is emptied before the recognizer runs, so it only holds blob IDs from results
		// raised since this call.
		_blobIdsByObjectIndex.Clear();
		if (_recognizer != null)
		{
			_recognizer.ProcessImage(null, ref detectionInfo);
		}
	}

	protected override void ReportObjectLeft(MotionObject motionObject, int objectIndex)
	{
		// Precondition: objectIndex must have been recorded by a result; otherwise the indexer
		// yields null and the cast to long throws.
		long id = (long)_blobIdsByObjectIndex[objectIndex];
		_eventProcessor.RegisterBlobTrack(id, motionObject.id);
		_blobIdsByObjectIndex.Remove(objectIndex);
	}

	protected override void ValidateMotionResult(ref MDResultInfo resultInfo)
	{
		// Only InternalError is treated as fatal; every other code returns normally with whatever
		// resultInfo holds.
		MDErrorCode mDErrorCode = NativeRcore.GetMotionResult(ref _handle, ref resultInfo);
		if (mDErrorCode == MDErrorCode.InternalError)
		{
			throw new System.ApplicationException();
		}
	}

	protected override bool TrySubmitZoneDetection(ref MDZoneDetectionInfo zoneDetectionInfo)
	{
		return NativeRcore.GetMotionZoneInfo(ref _handle, ref zoneDetectionInfo) == MDErrorCode.NoErrors;
	}

	protected override bool TryDetectObjects(ref MDObjectInfo objectInfo)
	{
		return NativeRcore.GetMotionObjectInfo(ref _handle, ref objectInfo) == MDErrorCode.NoErrors;
	}

	protected override void ApplyZoneInfo(ref MDZoneInfo zoneInfo)
	{
		if (_handle != System.IntPtr.Zero)
		{
			NativeRcore.SetMotionZoneMap(ref _handle, ref zoneInfo);
		}
	}

	protected override void ResetMotionDetector()
	{
		if (_handle != System.IntPtr.Zero)
		{
			NativeRcore.ResetMotionDetection(ref _handle);
		}
	}

	private void OnGenerateEvent(RawEvent externalEvent, bool generateAlarm)
	{
		GenerateEventDelegate generateEventDelegate = _generateEvent;
		if (generateEventDelegate != null)
		{
			generateEventDelegate(externalEvent, generateAlarm);
		}
	}

	protected override void OnShowChanged(bool show)
	{
	}

	protected override void FlushRecognition()
	{
		// The result is copied to a local so the processor and the event subscribers receive the
		// same object. RecognitionComplete fires even when no result is held, passing null.
		RecogResult recogResult = _prevRes;
		if (recogResult != null && _eventProcessor != null)
		{
			_eventProcessor.Process(recogResult);
		}
		this.RecognitionComplete?.Invoke(recogResult);
	}

	/// <summary>
	/// Both arrays must have at least one element. They stay pinned so the garbage collector cannot
	/// move them while native code writes through the pointers.
	/// </summary>
	public override unsafe void PushFrameBuffers(byte[] sceneBuffer, int[] mapBuffer)
	{
		fixed (byte* ptr = &sceneBuffer[0])
		{
			fixed (int* ptr2 = &mapBuffer[0])
			{
				NativeRcore.GetMotionMapData(ref _handle, ptr, ptr2);
			}
		}
	}

	public void ReleaseResources()
	{
		if (_handle != System.IntPtr.Zero)
		{
			NativeRcore.ClearChannelHandle(ref _handle);
		}
		if (_recognizer != null)
		{
			// Removing a newly built delegate works because delegate equality compares target and
			// method, so it matches the one added in CreateNativeHandle.
			_recognizer.ResultReady -= new RecogResultHandler(RecognizerRecognitionComplete);
			_recognizer = null;
		}
		if (_eventProcessor != null)
		{
			_eventProcessor.GenerateEvent -= new GenerateEventDelegate(OnGenerateEvent);
			_eventProcessor.Shutdown();
			_eventProcessor = null;
		}
	}

	/// <summary>
	/// Only GetChannelSettings gets an answer; every other command, and any non-Command object,
	/// yields null.
	/// </summary>
	public object HandleCommand(object command)
	{
		if (command is Command trackerCommand)
		{
			switch (trackerCommand.Type)
			{
				case CommandType.GetChannelSettings:
					return _channelSettings;
				default:
					return null;
			}
		}
		return null;
	}
}
