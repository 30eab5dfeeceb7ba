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
			ForbiddenChannelsRT = new List<Guid>();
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

		// The rights the configuration's REST groups set (078 RestGroupOptionsApplier), each a switch of the group's
		// users' client.
		public bool CanAcceptAlarmWithoutConfirmation { get; set; }

		public bool CanAccessArchiveMarks { get; set; }

		public bool CanAccessExpertMode { get; set; }

		public bool CanAccessNewCamera { get; set; }

		public bool CanAccessPlans { get; set; }

		public bool CanAccessReports { get; set; }

		public bool CanAccessSearch { get; set; }

		public bool CanAccessToAllUsersInUnifiedLog { get; set; }

		public bool CanAccessUnifiedLog { get; set; }

		public bool CanAccessVideoViaWeb { get; set; }

		public bool CanAddCameras { get; set; }

		public bool CanChangeChannelMode { get; set; }

		public bool CanChangePassword { get; set; }

		public bool CanConfigureWorkplace { get; set; }

		public bool CanCreateViews { get; set; }

		public bool CanDelayedClientReload { get; set; }

		public bool CanExportVideoToAvi { get; set; }

		public bool CanModifyCameras { get; set; }

		public bool CanReceiveMobilePush { get; set; }

		public bool CanRemoveBlurring { get; set; }

		public bool CanRemoveChannels { get; set; }

		public bool CanRunUserScenarios { get; set; }

		public bool CanUseArchiveExport { get; set; }

		public bool CanUseDatabase { get; set; }

		public bool CanWorkWithCell { get; set; }

		/// <summary>The group's users may look into every channel's archive ("findarchive"); not granted by default.</summary>
		public bool CanWatchArchive { get; set; }

		/// <summary>The channels the group's users may not watch live (besides the channels' own ForbiddenGroupsRT).</summary>
		public List<Guid> ForbiddenChannelsRT { get; set; }

		public bool MessengerCanSendMessages { get; set; }

		/// <summary>With CanConfigure: a senior administrator, who configures everything.</summary>
		public bool FullConfigAccess { get; set; }

		/// <summary>One permission covers both watching a channel live and its archive.</summary>
		public bool IsOnePermission { get; set; }

		public string Comment { get; set; }

		/// <summary>The event branches the group's users do not see in the unified log.</summary>
		public Gardalor.Archiving.EventRootTypes ForbiddenEventTypesInUnifiedLog { get; set; }

		/// <summary>The group's precedence for turning cameras (-1 to 100).</summary>
		public PtzPriorityLevel PtzPriority { get; set; }

		/// <summary>The grids the group's users may lay out; null: all.</summary>
		public List<GridTypes> GridTypesAllowed { get; set; }

		/// <summary>
		/// The rights a new group starts with: the client's viewing and working rights (live and archive work, sound,
		/// PTZ, export, search, logs, plans, views, messages); no configuring or administering right.
		/// </summary>
		public void GrantDefaultPermissions()
		{
			CanPTZ = CanReceiveSound = CanTransmitSound = CanManageRec = true;
			CanUseArchiveExport = CanExportVideoToAvi = CanAccessArchiveMarks = CanAccessSearch = CanAccessReports = true;
			CanAccessUnifiedLog = CanAccessPlans = CanCreateViews = CanChangePassword = CanAccessVideoViaWeb = true;
			CanReceiveMobilePush = CanChangeChannelMode = CanWorkWithCell = true;
			MessengerCanReceiveMessages = MessengerCanSendMessages = true;
		}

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
