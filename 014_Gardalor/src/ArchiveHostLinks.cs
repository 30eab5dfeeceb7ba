using System;
using Gardalor.Archiving;
using Gardalor.Config;

// The archive types' members that take other parts' types (IChannelBindingSource, ChannelRegistration,
// NotificationTarget); built once those parts are in.

public partial class ArchiveChannelSet
{
	public ArchiveChannelSet(ArchiveConfig archiveConfig, bool isUseDatabase, ArchiveProcessor archiveProcessor, IChannelBindingSource channelBindingSource, ICommonConfigReader commonConfigReader)
		: this(archiveConfig, isUseDatabase, archiveProcessor, commonConfigReader)
	{
		if (channelBindingSource == null)
			throw new ArgumentNullException("channelBindingSource");
	}

	/// <summary>Adds the channel with its thinning plan; false when the archive already keeps it.</summary>
	public bool AddChannel(Guid channelId, Guid serverId, string name, ArchiveChannelType channelType, ChannelRegistration thinningPlan)
	{
		return AddChannel(channelId, serverId, name, channelType, (object)thinningPlan);
	}
}

/// <summary>
/// The archive's event sink: where the archive's issues go.
/// </summary>
internal partial class ArchiveContext
{
	public NotificationTarget Target { get; private set; }

	public ArchiveContext(NotificationTarget target)
	{
		Target = target;
	}
}
