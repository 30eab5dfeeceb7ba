namespace Gardalor.Archiving
{
	/// <summary>
	/// Where the host's notifications go: the archive context is built over one (ServerHost.CreateEventSink, over the
	/// server's info provider) and is one itself, so an issue tracker can be made for it (ServerHost.CreateIssueTrackerFor).
	/// </summary>
	public class NotificationTarget
	{
	}
}
