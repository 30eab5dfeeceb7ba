using System;
using System.Collections.Generic;
using Gardalor.Schedule;

namespace Gardalor.Config
{
	/// <summary>
	/// A channel (a camera's video) of the system.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class SecChannel
	{
		public SecChannel()
		{
			Id = Guid.NewGuid();
			AnalyticModules = new List<Guid>();
			UserScenarios = new List<UserScenario>();
			SheduledTasksList = new List<ScheduledTask>();
		}

		public Guid Id { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// The address of the channel's device.
		/// </summary>
		public string Ip { get; set; }

		public bool IsDisabled { get; set; }

		/// <summary>
		/// The server sends the channel's video to the multicast group as well.
		/// </summary>
		public bool MulticastEnabled { get; set; }

		/// <summary>
		/// The channel's video is pushed to the cloud instead of being served by the server's own thread.
		/// </summary>
		public bool PushToCloud { get; set; }

		/// <summary>
		/// The ids of the analytics modules working on the channel.
		/// </summary>
		public List<Guid> AnalyticModules { get; set; }

		public List<UserScenario> UserScenarios { get; set; }

		public List<ScheduledTask> SheduledTasksList { get; set; }

		/// <summary>
		/// The archive depth of the channel in days: kept at least the minimum, removed past the maximum.
		/// </summary>
		public double ArchiveMinDeepnessInDays { get; set; }

		public double ArchiveMaxDeepnessInDays { get; set; }

		/// <summary>
		/// The thinning layers of the channel's archive; null when thinning is off.
		/// </summary>
		public ArchiveThinningSettings ArchiveThinningSettings { get; set; }

		public void RemoveAnalytics(List<Guid> analyticModuleIds)
		{
			AnalyticModules.RemoveAll(analyticModuleIds.Contains);
		}
	}
}
