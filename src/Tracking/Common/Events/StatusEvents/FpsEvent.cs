/*
 * Reports a frames-per-second value together with a flag marking it as low. The creator supplies
 * both values, and this class does no thresholding of its own.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;

namespace Tracking.Common.Events.StatusEvents
{
	[GardalorSerializable]
	[Guid("144CDCB5-A01A-4FB1-B10B-D79E94C2A31F")]
	[Serializable]
	[DistributeEventOnArchiveServer(true, false)]
	public class FpsEvent : StatusEvent
	{
		readonly double _fps;
		readonly bool _isLow;

		public FpsEvent(double fps, bool isLow)
		{
			_fps = fps;
			_isLow = isLow;
		}

		public double Fps { get { return _fps; } }

		public bool IsLow { get { return _isLow; } }
	}
}
