using System;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The server's motion detection on the channel's decoded frames (those MotionDetectionCollector gives, wired only when
/// the channel's config enables the server's motion detector and not the camera's own): the detector is the first
/// motion detector a plug-in registered (PluginFactory.GetDeviceRegistry().CreateMotionDetector()), over one zone, the
/// whole frame, with noise level 10 as a zone is handed to a detector; each frame with motion raises a
/// MotionDetectionEvent, the first frame without motion after it a NoMotionDetectionEvent, through the channel's
/// event receiver, so they reach the channel's event queues (clients, the analyser's own queue).
/// </summary>
internal partial class ChannelAnalyser
{
	private const float MotionZoneNoiseLevel = 10f;

	private ZoneDetectorBase _motionDetector;
	/// <summary>The zones motion is looked for in (the whole frame); the analysts are told of them too.</summary>
	private readonly MDZone[] _motionZones = { new MDZone(new byte[,] { { 1 } }, MotionZoneNoiseLevel, 0f, 0f, Guid.NewGuid()) };
	private bool _isMotionDetectorCreated;
	/// <summary>The last decoded frame the detector looked at showed motion.</summary>
	private bool _isMotion;

	private bool IsServerMotionDetectionOn
	{
		get { return _channelDef != null && _channelDef.IsMotionDetectorEnabled && !_channelDef.IsCamMDEnabled; }
	}

	/// <summary>
	/// One decoded frame the analyser takes: the detector runs on it, then the channel's analysts get it with the motion
	/// found (ChannelAnalyser.Analysts.cs). A frame holding no picture is passed over.
	/// </summary>
	private void AnalyseFrame(IDecodedFrame decodedFrame)
	{
		var image = GetImage(decodedFrame);
		if (image == null || image.Data == null)
			return;
		BackgroundImage background;
		var motionMap = DetectMotion(image, decodedFrame.HasDependencies, out background);
		if (HasAnalysts)
			RunAnalysts(image, motionMap, background);
		if (HasIndexators)
			RunIndexators(image, motionMap, background);
	}

	/// <summary>
	/// Runs the detector on one decoded picture and gives the motion it found (and, for the channel's analysts, the
	/// background it has learned); a channel without a detector, or a picture the detector fails on (logged), gives
	/// none, so the analyser's thread goes on.
	/// </summary>
	private MotionMap DetectMotion(ImageData image, bool hasDependencies, out BackgroundImage background)
	{
		background = null;
		if (!IsServerMotionDetectionOn)
			return null;
		var detector = GetMotionDetector();
		if (detector == null)
			return null;

		MotionMap motionMap;
		try
		{
			motionMap = detector.Detect(new ImageDataFrame(image, hasDependencies));
			if (HasAnalysts || HasIndexators)
				background = detector.GetBackgroundImage();
		}
		catch (Exception ex)
		{
			ErrorLogger.LogException(ex, string.Format("Channel {0}: motion detection failed on a frame", ChannelId));
			return null;
		}
		var wasMotion = _isMotion;
		_isMotion = motionMap != null && motionMap.MotionExists;
		if (_isMotion)
			GenerateMotionEvent(new MotionDetectionEvent { EventTime = image.Timestamp });
		else if (wasMotion)
			GenerateMotionEvent(new NoMotionDetectionEvent { EventTime = image.Timestamp });
		return motionMap;
	}

	private static ImageData GetImage(IDecodedFrame decodedFrame)
	{
		var frameReference = decodedFrame as DecodedFrameReference;
		if (frameReference != null)
			return frameReference.TakeImage();
		var frameView = decodedFrame as SharedFrameView;
		if (frameView != null)
			return frameView.ToImageData();
		var videoFrame = decodedFrame as ReferencedVideoFrame;
		return videoFrame != null ? videoFrame.GetImageData() : null;
	}

	private ZoneDetectorBase GetMotionDetector()
	{
		if (_isMotionDetectorCreated)
			return _motionDetector;
		_isMotionDetectorCreated = true;
		try
		{
			_motionDetector = PluginFactory.GetDeviceRegistry().CreateMotionDetector();
			if (_motionDetector != null)
				_motionDetector.SetZones(_motionZones);
			else
				ErrorLogger.LogError(string.Format("Channel {0}: no motion detector is registered, motion is not detected", ChannelId));
		}
		catch (Exception ex)
		{
			_motionDetector = null;
			ErrorLogger.LogException(ex, string.Format("Channel {0}: the motion detector could not be created", ChannelId));
		}
		return _motionDetector;
	}

	/// <summary>An analyst's detector (VideoAnalyst.ReplaceMotionDetector) finds the channel's motion from now on.</summary>
	private void ReplaceMotionDetector(ZoneDetectorBase detector)
	{
		detector.SetZones(_motionZones);
		_motionDetector = detector;
		_isMotionDetectorCreated = true;
	}

	private void GenerateMotionEvent(RawEvent rawEvent)
	{
		if (_serverEventReceiver == null)
			return;
		_serverEventReceiver.GenerateEvent(CoreEvent.CreateChannelEvent(ChannelId, rawEvent,
			InitiatorProvider.GetInitiator(SystemInitiatorTypes.System), EventCategories.None));
	}
}
