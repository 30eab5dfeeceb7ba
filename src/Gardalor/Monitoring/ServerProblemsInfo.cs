using Gardalor.ClientServer;

namespace Gardalor.Monitoring
{
	/// <summary>
	/// The problems a server reports to the monitoring (ServerInfoRequestProcessor): no configuration synchronization,
	/// the archive's errors, an overloaded subsystem, a licence problem and the reserve mode.
	/// </summary>
	public class ServerProblemsInfo
	{
		public bool NoConfigSynchronization { get; set; }

		public ArchiveErrors ArchiveErrors { get; set; }

		public bool SubSystemsOverload { get; set; }

		public bool LicenseProblem { get; set; }

		public bool ReservedModeActivated { get; set; }
	}
}
