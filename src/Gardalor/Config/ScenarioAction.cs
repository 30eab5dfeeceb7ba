using System;
using System.Collections.Generic;
using Gardalor.Action_;
using Gardalor.Scenario;

namespace Gardalor.Config
{
	/// <summary>
	/// One action of a channel's scenario, run when the event it is kept under (SecChannel.EventHandlers) occurs: what
	/// is done (Action), for which channels, owned by which channel, how often at most, and under which conditions on
	/// the event's fields (all of them must hold; none given: always).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ScenarioAction
	{
		public Guid OwnerChannelId { get; set; }

		public List<Guid> ChannelIdList { get; set; } = new List<Guid>();

		public IAction Action { get; set; }

		/// <summary>The shortest time between two runs of the action, in milliseconds.</summary>
		public int RepeatIntervalMs { get; set; }

		public List<ScenarioCondition> Conditions { get; set; }
	}
}
