using System;
using Gardalor.Archiving;
using Gardalor.Config;

// The archive types' members that take other parts' types (ThinningPlan, NotificationTarget,
// DaemonConnectionInfo).

/// <summary>
/// The archive's event sink: where the archive's issues go. Its callers (ServerHost.2.cs, BrirarelService.cs) do not name
/// it ArchiveContext, as 085's ArchiveContext (a new file's channel) is another class.
/// </summary>
internal partial class ArchiveEventSink : NotificationTarget
{
	public NotificationTarget Target { get; private set; }

	public ArchiveEventSink(NotificationTarget target)
	{
		Target = target;
	}
}

/// <summary>
/// The platform services' archive side: the archive's drives, the drives' health and the system drive.
/// </summary>
public partial class DaemonConnectionInfo
{
	private readonly ArchiveProcessor _archiveProcessor = new ArchiveProcessor();
	private readonly DriveHardwareReader _driveHardwareReader = new DriveHardwareReader();
	private readonly DriveInfoSource _driveInfoSource = new DriveInfoSource();

	public ArchiveProcessor GetArchiveProcessor()
	{
		return _archiveProcessor;
	}

	public DriveHardwareReader GetDriveHardwareReader()
	{
		return _driveHardwareReader;
	}

	public DriveInfoSource GetDriveInfoSource()
	{
		return _driveInfoSource;
	}

	/// <summary>Finds the machine's running processes by name (the push gateway's client is given it).</summary>
	public IGatewayCredentials GetGatewayCredentials()
	{
		return new ProcessFinder();
	}
}
