using System;
using Gardalor.ClientServer;

namespace Gardalor.Analysis.CrossCameraTracking
{
	/// <summary>
	/// Starts a cross-camera tracking from a frame of a channel's archive (Parameters: where and how to start).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class CrossCameraTrackingStartRequest : ServerRequest
	{
		public CrossCameraTrackingStartRequest(string serverUrl, Guid channelId, AuthInfo authInfo, CrossCameraTrackingStartParameters parameters)
			: base(new ServerUrls(serverUrl), channelId, authInfo)
		{
			Parameters = parameters;
		}

		public CrossCameraTrackingStartParameters Parameters { get; private set; }
	}

	/// <summary>
	/// Where a cross-camera tracking starts: the channel whose archive frame is tracked from.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class CrossCameraTrackingStartParameters
	{
		public Guid ChannelId { get; set; }

		// The time of the frame the tracking starts from, where to look for it, and whether it is the track's first frame
		// (107's CrossCameraStartLinkFinder reads them; 065's CrossCameraTrackingService sets them).
		public DateTime OriginalFrameUtcTime { get; set; }

		public CrossCameraTrackingStartSearchDirection SearchDirection { get; set; }

		public bool IsStart { get; set; }

		// How fast the tracking lowers its likeness threshold (065's CrossCameraTrackingClient sets it; no processor reads it).
		public ThresholdDecreaseRate DecreaseRate { get; set; }
	}
}
