using System.Diagnostics;
using System.IO;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// Starts a server update ("update_server", UpdateServerProcessor): the updater program of the given name in the
    /// server's update folder (InstallUpdateRequestProcessor's, &lt;temp&gt;/BrirarelUpdater), with the arguments the
    /// updater (071's CommonUpdater) reads for a server update: the server and the user to reconnect to.
    /// </summary>
    public class ServerUpdater
    {
        private readonly PlatformServicesProvider _servicesProvider;

        public ServerUpdater(PlatformServicesProvider servicesProvider)
        {
            _servicesProvider = servicesProvider;
        }

        public void UpdateServer(ServerInfo2 serverInfo, string fileName)
        {
            var updaterPath = Path.Combine(Path.GetTempPath(), AppConstants.UpdaterName, fileName);
            if (!File.Exists(updaterPath))
                throw new FileNotFoundException("The updater is not in the update folder", updaterPath);
            var arguments = string.Format("\"{0}\" -serverupdate -server \"{1}\" -port \"{2}\" -user \"{3}\"",
                AppConstants.GalsaVel, serverInfo.Address, serverInfo.Port, serverInfo.GetAuthInfo().UserName);
            _servicesProvider.GetNativeService().StartProcess(new ProcessStartInfo(updaterPath, arguments) { UseShellExecute = false });
        }
    }
}
