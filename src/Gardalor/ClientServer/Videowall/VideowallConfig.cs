using System;
using System.Collections.Generic;

namespace Gardalor.ClientServer.Videowall
{
	/// <summary>
	/// The video wall layout: which monitor (by number) shows what, when it was last changed, and its grid.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class VideowallConfig
	{
		private readonly Dictionary<int, Guid> _monitors;

		public VideowallConfig(Dictionary<int, Guid> monitors, DateTime changedTimeUtc, VideowallGridTypes videowallGridType)
		{
			_monitors = monitors;
			ChangedTimeUtc = changedTimeUtc;
			VideowallGridType = videowallGridType;
		}

		public DateTime ChangedTimeUtc { get; }

		public VideowallGridTypes VideowallGridType { get; }
	}

	public enum VideowallGridTypes
	{
		Tetra,
		D3
	}
}
