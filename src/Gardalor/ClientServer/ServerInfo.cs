using System;
using Gardalor.Config;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// What a server tells about itself: who it is, its version and licence, the problem it reports and which
    /// of its subsystems are overloaded.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class ServerInfo
    {
        public Guid ServerId { get; set; }

        public string ServerName { get; set; }

        public string ServerVersion { get; set; }

        public LicParams LicenseParameters { get; set; }

        public ServerProblems ServerProblem { get; set; }

        public SubSystemStates SubSystemStates { get; set; }

        public ServerStates ServerState { get; set; }
    }

    /// <summary>
    /// Whether a server's info shows it in error: a reported problem or an overloaded subsystem.
    /// </summary>
    public static class ServerInfoChecker
    {
        public static bool HasError(ServerInfo serverInfo)
        {
            var states = serverInfo.SubSystemStates;
            return serverInfo.ServerProblem != ServerProblems.None ||
                   (states != null && (states.AnalyseSystemOverload || states.ArchiveOverload || states.ClientServerOverload));
        }
    }
}
