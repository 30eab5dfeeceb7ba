using System;

namespace Gardalor.Archiving
{
	/// <summary>
	/// Limits concurrent archive reads: when enabled, at most MaxReadCount readers hold a slot, and a reader waits
	/// TimeOutMs for one.
	/// </summary>
	[Serializable]
	public class SemaphoreOptions
	{
		public bool Enable { get; set; }
		public int MaxReadCount { get; set; }
		public int TimeOutMs { get; set; }
	}
}
