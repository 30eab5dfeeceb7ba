using System;

namespace Gardalor.ConfigProviding
{
	/// <summary>
	/// Which revision of the common configuration a store or server holds, without the configuration itself: its
	/// revision, and either the last critical revision or the previous revision with the time it was saved.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class CommonConfigInfo
	{
		public CommonConfigInfo(Guid revId, Guid criticalRevId)
		{
			RevId = revId;
			CriticalRevId = criticalRevId;
		}

		public CommonConfigInfo(Guid revId, Guid prevRevId, DateTime timeStamp)
		{
			RevId = revId;
			PrevRevId = prevRevId;
			TimeStamp = timeStamp;
		}

		public Guid RevId { get; }

		public Guid CriticalRevId { get; }

		public Guid PrevRevId { get; }

		public DateTime TimeStamp { get; }
	}
}
