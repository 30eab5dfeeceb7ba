using System;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// What the server keeps of one channel across restarts: the PTZ tour it was running (Guid.Empty for none) and the
	/// tour's last position, so the tour is resumed where it stood.
	/// </summary>
	[Serializable]
	public class ChannelAnalyserState
	{
		public Guid ActiveTourId { get; set; }

		public int LastTourPosition { get; set; }
	}
}
