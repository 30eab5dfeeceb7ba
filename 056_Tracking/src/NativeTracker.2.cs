/*
 * Drives a native motion-detection channel, held as a raw handle, through the MotionDetectorBase
 * overrides. OpenNativeTracker must run first: it creates the native channel, a TrackingProcessor
 * and a ChannelTracker, and subscribes to both. ChannelTracker results arrive in
 * RecognizerRecognitionComplete, which records blob IDs per motion-object index and keeps the
 * result; ProcessRecognition later hands that result to the processor. UpdateObjectBlob consumes
 * the recorded IDs, and processor events are forwarded to the delegate given at construction.
 */
using Gardalor;
using Gardalor.Action_;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;

public class NativeTracker : MotionDetectorBase
{
	/// <summary>
	/// Computed once per process on first access, by checking for a file named AllTracks relative
	/// to the current directory.
	/// </summary>
	private static bool? _allTracksFileExists;

	/// <summary>
	/// Maps a motion-object index to a blob ID. It is cleared at each ProcessDetection, filled from
	/// recognition results and emptied entry by entry in UpdateObjectBlob.
	/// </summary>
	private readonly Hashtable _blobIdsByObjectIndex;

	private ChannelTracker _channelTracker;

	private TrackingProcessor _processor;

	private ChannelSettings _channelSettings;

	private readonly Guid _channelId;

	private DateTime _lastSettingsUpdate;

	public const int DefaultBlobTimeout = 5;

	private GenerateEventDelegate _generateEvent;

	/// <summary>
	/// Zero means no native channel exists. The handle is passed by reference into every native
	/// call.
	/// </summary>
	private IntPtr _nativeInstPtr = IntPtr.Zero;

	private readonly object _additionalOptions;

	private readonly TrackerType _trackerType;

	private RecogResult _prevRes;

	public static bool AllTracksFileExists
	{
		get
		{
			if (!NativeTracker._allTracksFileExists.HasValue)
			{
				NativeTracker._allTracksFileExists = new bool?(File.Exists("AllTracks"));
			}
			return NativeTracker._allTracksFileExists.Value;
		}
	}

	public NativeTracker(GenerateEventDelegate generate, ChannelSettings settings, Guid channelID, object additionalOptions, TrackerType type)
	{
		base.IsShadowDetecting = true;
		base.FullAnalyzeFPS = 30.0;
		_trackerType = type;
		this._blobIdsByObjectIndex = new Hashtable();
		this._generateEvent += generate;
		this._channelSettings = settings;
		this._channelId = channelID;
		this._additionalOptions = additionalOptions;
	}

	/// <summary>
	/// The ChannelTracker receives new settings at once; the processor receives them only at the
	/// next settings-interval check in RecognizerRecognitionComplete.
	/// </summary>
	public void SetSettings(ChannelSettings settings)
	{
		this._channelSettings = settings;
		if (this._channelTracker != null)
			this._channelTracker.SetSettings(settings);
	}

	protected override void ResetInternalState()
	{
		ChannelNative.InitializeTracking();
	}

	protected override void CloseNativeTracker()
	{
		if (this._nativeInstPtr != IntPtr.Zero)
		{
			NativeMethods.ResetChannel(ref this._nativeInstPtr);
		}
	}

	protected override void OpenNativeTracker()
	{
		try
		{
			// Releasing first detaches handlers from any earlier tracker and processor, so
			// reopening does not deliver results twice.
			this.Release();
			ChannelOptions options = default(ChannelOptions);
			ChannelErrors channelErrors = NativeMethods.CreateChannelNative(ref this._nativeInstPtr, ref options);
			// Any error code other than the default aborts before the processor and the
			// ChannelTracker are created.
			if (channelErrors != default(ChannelErrors))
			{
				throw new ApplicationException();
			}

			this._processor = new TrackingProcessor(this._channelSettings, this._channelId, this._additionalOptions);
			this._processor.GenerateEvent += new GenerateEventDelegate(this.OnGenerateEvent);
			// Starting at MinValue makes the first recognition result push the settings to the
			// processor.
			this._lastSettingsUpdate = DateTime.MinValue;
			this._channelTracker = new ChannelTracker(this._channelSettings, this._nativeInstPtr, this._trackerType);
			this._channelTracker.ResultReady += new DoTrackerEvent(this.RecognizerRecognitionComplete);
		}
		catch
		{
			throw;
		}
	}

	protected override void ProcessDetection(ref DetectionInfo detectionInfo)
	{
		this._blobIdsByObjectIndex.Clear();
		if (this._channelTracker != null)
			this._channelTracker.ProcessImage(null, ref detectionInfo);
	}

	protected override void UpdateObjectBlob(MotionObject motionObject, int motionObjectIndex)
	{
		// The index must have been recorded since the last ProcessDetection. A missing key yields
		// null, and the unboxing cast then throws; the stored ID must also be a boxed long.
		long num = (long)this._blobIdsByObjectIndex[motionObjectIndex];
		this._processor.AddMotionObject(num, motionObject.id);
		// Removing the entry means each recorded blob ID is handed to the processor once.
		this._blobIdsByObjectIndex.Remove(motionObjectIndex);
	}

	protected override void ProcessMdResult(ref MDResultInfo initInfo)
	{
		MDErrorCode result = NativeMethods.InitializeDetection(ref this._nativeInstPtr, ref initInfo);
		// Only this result code aborts; every other code from the native call is accepted.
		if (result == MDErrorCode.NonIsotropyAndRectangularStab)
		{
			throw new ApplicationException();
		}
	}

	protected override bool DetectZones(ref MDZoneDetectionInfo info)
	{
		return NativeMethods.DetectMotionZones(ref this._nativeInstPtr, ref info) == MDErrorCode.NoError;
	}

	protected override bool TryDetectObjects(ref MDObjectInfo objInfo)
	{
		return NativeMethods.GetMotionObjects(ref this._nativeInstPtr, ref objInfo) == MDErrorCode.NoError;
	}

	protected override void UpdateZone(ref MDZoneInfo result)
	{
		if (this._nativeInstPtr != IntPtr.Zero)
			NativeMethods.SetMotionZones(ref this._nativeInstPtr, ref result);
	}

	protected override void ResetZones()
	{
		if (this._nativeInstPtr != IntPtr.Zero)
			NativeMethods.ClearMotionZones(ref this._nativeInstPtr);
	}

	private void OnGenerateEvent(RawEvent externalEvent, bool generateAlarm)
	{
		// Copying the delegate first keeps an unsubscribe between the check and the call from
		// producing a null invocation.
		GenerateEventDelegate generateEvent = this._generateEvent;
		if (generateEvent != null)
		{
			generateEvent.Invoke(externalEvent, generateAlarm);
		}
	}

	private void RecognizerRecognitionComplete(RecogResult res)
	{
		if (res == null)
		{
			// Clearing the stored result makes the next ProcessRecognition skip processing and
			// raise its event with null.
			this._prevRes = null;
			return;
		}
		DateTime time = DateTime.FromFileTime(res.Time);
		// With a last update at 10:00, a result stamped 10:04 pushes nothing, while one stamped
		// 10:05:01 pushes the settings and becomes the new baseline.
		if (time > this._lastSettingsUpdate + NativeTracker.SettingsUpdateInterval)
		{
			this._processor.UpdateSettings(this._channelSettings);
			this._lastSettingsUpdate = time;
		}
		if (res.Groups != null)
		{
			foreach (GroupDescriptionEx g in res.Groups)
			{
				// Only positive indices are recorded, and if several groups share an index, the
				// first blob ID wins.
				if (g.Group.motionObjectIndex > 0)
				{
					if (!this._blobIdsByObjectIndex.ContainsKey(g.Group.motionObjectIndex))
					{
						this._blobIdsByObjectIndex.Add(g.Group.motionObjectIndex, g.Group.uniqueBlobID);
					}
				}
			}
		}
		this._prevRes = res;
	}

	protected override void ProcessRecognition()
	{
		var prevRes = this._prevRes;
		if (prevRes != null && _processor != null)
			this._processor.Process(prevRes);
		// The event is raised even when there is no stored result or no processor.
		if (RecognitionCompleted != null)
			RecognitionCompleted(prevRes);
	}

	unsafe public override void ProcessBuffers(byte[] imageData, int[] versionBlocks)
	{
		// Both arrays must be non-empty, because taking the address of element 0 throws on an
		// empty array. Pinning keeps them in place for the native call.
		fixed (byte* cImagePtr = &imageData[0])
		{
			fixed (int* pBlockVersionArr = &versionBlocks[0])
			{
				NativeMethods.GetMotionMap(ref this._nativeInstPtr, cImagePtr, pBlockVersionArr);
			}
		}
	}

	public event DoTrackerEvent RecognitionCompleted;

	public void Release()
	{
		if (this._nativeInstPtr != IntPtr.Zero)
		{
			NativeMethods.ResetChannel(ref this._nativeInstPtr);
		}
		if (this._channelTracker != null)
		{
			this._channelTracker.ResultReady -= new DoTrackerEvent(this.RecognizerRecognitionComplete);
			this._channelTracker = null;
		}
		if (this._processor != null)
		{
			this._processor.GenerateEvent -= new GenerateEventDelegate(this.OnGenerateEvent);
			this._processor.StopController();
			this._processor = null;
		}
	}

	public object ProcessCommand(object b)
	{
		// Only a Cs command gets an answer, which is the current channel settings; anything else
		// returns null.
		Gardalor.Analysis.TrackerNS.Command command = b as Gardalor.Analysis.TrackerNS.Command;
		if (command == null)
		{
			return null;
		}
		Gardalor.Analysis.TrackerNS.CommandType commandType = command.Type;
		if (commandType == Gardalor.Analysis.TrackerNS.CommandType.Cs)
		{
			return this._channelSettings;
		}
		return null;
	}

	protected override void OnStatusChanged(bool b)
	{
	}

	private static readonly TimeSpan SettingsUpdateInterval = TimeSpan.FromMinutes(5.0);
}
