using System.Runtime.CompilerServices;

// The gateway's start (build/Gateway: SymeZo.exe) makes the gateway's internal classes.
[assembly: InternalsVisibleTo("SymeZo")]
