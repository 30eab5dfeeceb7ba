using System;

namespace Gardalor.HttpApi
{
	/// <summary>
	/// Where the HTTP API gives an event type's events (HttpEventDataExtractor.GetHttpEventAvailabilityModes, from the
	/// type's save mode): as they come, and from the special archive ("specialarchiveevents").
	/// </summary>
	[Flags]
	public enum HttpEventAvailabilityMode
	{
		Undefined = 0,
		RealTime = 1,
		SpecialArchive = 2
	}
}
