using System;

namespace Gardalor.Archiving
{
	/// <summary>
	/// One channel of a server's archive info: the times of its first and last stored frames (used by 088's
	/// cross-camera step processor, which checks that a searched range holds video).
	/// </summary>
	[Serializable]
	public class ArchiveChannelInfo
	{
		public ArchiveChannelInfo()
		{
		}

		public ArchiveChannelInfo(Guid id)
		{
			Id = id;
		}

		public Guid Id { get; set; }

		public DateTime? FirstSoundFrameTime { get; set; }

		public DateTime? LastSoundFrameTime { get; set; }

		public DateTime? FirstFrameTime { get; set; }

		public DateTime? LastFrameTime { get; set; }
	}
}
