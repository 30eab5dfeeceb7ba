using System;
using System.Collections.Generic;

namespace Gardalor
{
	/// <summary>
	/// A camera with the analytics modules (analysts) attached to it, as an analytics server is told of them.
	/// </summary>
	public class AnalyticsServerRequest
	{
		public Guid CameraId { get; set; }

		public List<Guid> AnalystIds { get; set; }
	}
}
