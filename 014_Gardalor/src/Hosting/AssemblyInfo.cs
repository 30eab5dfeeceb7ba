using System.Runtime.CompilerServices;

// The server's start program (build/Server) calls ServiceStartup.Run, which is internal.
[assembly: InternalsVisibleTo("Server")]
