using System.Runtime.CompilerServices;

// The monitoring server's start (build/MonitoringServer) runs AgentMain.
[assembly: InternalsVisibleTo("MonitoringServer")]
