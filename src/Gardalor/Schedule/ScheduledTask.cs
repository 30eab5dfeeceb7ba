using System;

namespace Gardalor.Schedule
{
	/// <summary>
	/// A task a channel runs on a schedule. Tasks of old configurations have no id until one is set.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ScheduledTask
	{
		public Guid Id { get; set; }

		public string TaskName { get; set; }

		public void SetUniqId()
		{
			Id = Guid.NewGuid();
		}
	}
}
