using System.Diagnostics;
using System.Security.Principal;

namespace LogPackUtil.Logalizer.ElevatedService
{
    /// <summary>
    /// The elevated service: the part of the utility that reads what only an administrator may (the system's event logs,
    /// the installed programs). It runs in the utility's own process once its module is registered.
    /// </summary>
    internal class ElevatedServiceModule : RegistrationModule
    {
        public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
        {
            ElevationHelper.ServiceStarted = true;
        }
    }

    internal static class ElevationHelper
    {
        internal static bool ServiceStarted { get; set; }

        public static bool IsCurrentProcessWithElevationRights()
        {
            using (var identity = WindowsIdentity.GetCurrent())
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static bool ServiceIsAlive()
        {
            return ServiceStarted;
        }

        /// <summary>Starts the utility again with an administrator's rights and ends this process.</summary>
        public static void RestartElevatedProcess()
        {
            var current = Process.GetCurrentProcess().MainModule.FileName;
            Process.Start(new ProcessStartInfo(current) { Verb = "runas", UseShellExecute = true });
            System.Windows.Application.Current.Shutdown();
        }
    }
}
