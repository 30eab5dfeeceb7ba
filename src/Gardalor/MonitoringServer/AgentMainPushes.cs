using System.Threading;
using Gardalor.Monitoring;
using SylaFen.Json;

namespace Gardalor.MonitoringServer
{
    internal static partial class AgentMain
    {
        private static ServiceRun _run;

        /// <summary>
        /// A monitoring agent's push (its server's machine): kept as the performance of the watched server at the
        /// address it names (as the settings name it, normalised); false for a server this monitoring server does not watch.
        /// </summary>
        internal static bool SaveMonitoringInfo(WorkstationInfo workstationInfo)
        {
            if (workstationInfo == null || workstationInfo.ComputerInfo == null || string.IsNullOrEmpty(workstationInfo.ServerUrl))
                return false;
            var serverUrl = UrlUtils.NormalizeUrl(workstationInfo.ServerUrl);
            ServerInfoWorker worker;
            MonitoringServerSettings settings;
            lock (ServerStatesLockObj)
            {
                if (!ServerInfoWorkers.TryGetValue(serverUrl, out worker))
                    return false;
                ServersMonitoringSettings.TryGetValue(serverUrl, out settings);
            }
            worker.SetComputerInfo(workstationInfo.ComputerInfo, settings);
            return true;
        }

        /// <summary>
        /// The monitoring's scene changed (its settings were saved, or a server's channels could not be set up): after
        /// delayMs every watched server is taken as started anew at its next poll, so its configuration is read again
        /// and its channels' testers start over.
        /// </summary>
        private static void SceneConfigChanged(int delayMs)
        {
            if (delayMs > 0)
                Thread.Sleep(delayMs);
            foreach (var worker in ServerInfoWorkers.Values)
                worker.Restart();
        }
    }
}
