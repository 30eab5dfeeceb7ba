// The monitoring agent's program (build/MonitoringAgent) starts the agent through the library's internal classes.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("MonitoringAgent")]
