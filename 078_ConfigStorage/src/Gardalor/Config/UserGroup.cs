using System;
using System.Collections.Generic;
using System.Linq;

namespace Gardalor.Config
{
	/// <summary>
	/// A group of users and the rights its users have. Two groups are equal when they are the same group with the
	/// same rights.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class UserGroup
	{
		public UserGroup()
		{
			Id = Guid.NewGuid();
			ForbiddenPlans = new List<Guid>();
			ForbiddenAnaliticModules = new List<Guid>();
		}

		public Guid Id { get; set; }

		public string Name { get; set; }

		public bool IsAdmin { get; set; }

		public bool IsJuniorAdmin { get; set; }

		public bool CanConfigure { get; set; }

		public bool CanConfigureChannels { get; set; }

		public bool CanConfigureVideowall { get; set; }

		public bool CanBrowsingVideowall { get; set; }

		/// <summary>The group's users receive the messenger's messages.</summary>
		public bool MessengerCanReceiveMessages { get; set; }

		/// <summary>
		/// Set when the group configures only the servers given to it.
		/// </summary>
		public bool CanConfigureServers { get; set; }

		public bool CanManageRec { get; set; }

		public bool CanPTZ { get; set; }

		public bool CanReceiveSound { get; set; }

		/// <summary>Whether the group's users get a channel's main stream (not set: the gateway sends them the alternative one).</summary>
		public bool? CanReceiveMainStream { get; set; }

		/// <summary>Whether the group's users get video through the gateway (not set: they do).</summary>
		public bool? CanGetTranscodedVideoFromMobileServer { get; set; }

		/// <summary>Whether the group's users may send sound to the channels' cameras.</summary>
		public bool CanTransmitSound { get; set; }

		/// <summary>Whether a user of the group may stop the standalone server (close it from its tray).</summary>
		public bool CanShutdown { get; set; }

		/// <summary>How many client computers a user of the group may be connected from at once (ClientConnectionManager).</summary>
		public int LimitOfClientConnectionsPerUser { get; set; }

		public bool CanAccessEditingAnalystPluginsInClient { get; set; }

		public List<Guid> ForbiddenPlans { get; set; }

		public List<Guid> ForbiddenAnaliticModules { get; set; }

		public override bool Equals(object obj)
		{
			return obj is UserGroup other && other.Id == Id && other.Name == Name && other.IsAdmin == IsAdmin
				&& other.IsJuniorAdmin == IsJuniorAdmin && other.CanConfigure == CanConfigure
				&& other.CanConfigureChannels == CanConfigureChannels && other.CanConfigureVideowall == CanConfigureVideowall
				&& other.CanBrowsingVideowall == CanBrowsingVideowall
				&& other.MessengerCanReceiveMessages == MessengerCanReceiveMessages
				&& other.CanConfigureServers == CanConfigureServers && other.CanManageRec == CanManageRec
				&& other.CanPTZ == CanPTZ && other.CanReceiveSound == CanReceiveSound && other.CanTransmitSound == CanTransmitSound
				&& other.LimitOfClientConnectionsPerUser == LimitOfClientConnectionsPerUser && other.ForbiddenPlans.SequenceEqual(ForbiddenPlans)
				&& other.ForbiddenAnaliticModules.SequenceEqual(ForbiddenAnaliticModules);
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}
	}
}
