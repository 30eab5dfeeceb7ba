/*
 * Declares operations to end all target applications and reboot the machine.
 */
namespace PelsaTro.CentralServerUpdate {
	internal interface IAppKiller {
		bool KillAll();

		void RebootMachine(string cmdArgs);
	}
}
