/*
 * Serializable per-camera record holding the camera id, settings byte arrays keyed by Guid, a Guid
 * list for editing, and stream, rotation, motion-detection and perspective settings.
 */
using System;
using System.Collections.Generic;
using Gardalor.Analysis;
using Gardalor.Config;
using Gardalor.Network.WebSockets.Dto;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.VideoAnalyticsServer
{
	[Serializable]
	internal class AnalyticsCameraInfo
	{
		public Guid CameraId { get; set; }

		/// <summary>
		/// Values are kept as raw byte arrays, and no code here reads or checks them.
		/// </summary>
		public Dictionary<Guid, byte[]> AnalystsSettings { get; set; }

		public List<Guid> AttachedAnalystsForEditing { get; set; }

		public int AnalyzeTemp { get; set; }

		public SubStreamParameters StreamSettings { get; set; }

		public RotationModes StreamRotationMode { get; set; }

		public MotionDetectionSettings MotionDetectionSettings { get; set; }

		public PerspectiveInitialiseSettings PerspectiveSettings { get; set; }
	}
}
