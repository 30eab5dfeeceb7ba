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
	private bool _isMotionDetectorCreated;
	/// <summary>The last decoded frame the detector looked at showed motion.</summary>
	private bool _isMotion;

	private bool IsServerMotionDetectionOn
	{
		get { return _channelDef != null && _channelDef.IsMotionDetectorEnabled && !_channelDef.IsCamMDEnabled; }
	}

	/// <summary>
	/// Runs the detector on one decoded frame; a frame holding no picture, a channel without a detector, or a frame the
	/// detector fails on (logged) is passed over, so the analyser's thread goes on.
	/// </summary>
	private void DetectMotion(IDecodedFrame decodedFrame)
	{
		if (!IsServerMotionDetectionOn)
			return;
		var image = GetImage(decodedFrame);
		if (image == null || image.Data == null)
			return;
		var detector = GetMotionDetector();
		if (detector == null)
			return;

		MotionMap motionMap;
		try
		{
			motionMap = detector.Detect(new ImageDataFrame(image, decodedFrame.HasDependencies));
		}
		catch (Exception ex)
		{
			ErrorLogger.LogException(ex, string.Format("Channel {0}: motion detection failed on a frame", ChannelId));
			return;
		}
		var wasMotion = _isMotion;
		_isMotion = motionMap != null && motionMap.MotionExists;
		if (_isMotion)
			GenerateMotionEvent(new MotionDetectionEvent { EventTime = image.Timestamp });
		else if (wasMotion)
			GenerateMotionEvent(new NoMotionDetectionEvent { EventTime = image.Timestamp });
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
				_motionDetector.SetZones(new[] { new MDZone(new byte[,] { { 1 } }, MotionZoneNoiseLevel, 0f, 0f, Guid.NewGuid()) });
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

	private void GenerateMotionEvent(RawEvent rawEvent)
	{
		if (_serverEventReceiver == null)
			return;
		_serverEventReceiver.GenerateEvent(CoreEvent.CreateChannelEvent(ChannelId, rawEvent,
			InitiatorProvider.GetInitiator(SystemInitiatorTypes.System), EventCategories.None));
	}
}
