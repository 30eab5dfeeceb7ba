using System.Runtime.CompilerServices;

// The decoding server's start (build/DecodingServer compiles ServerStartup.cs) uses the host and module classes,
// which are internal.
[assembly: InternalsVisibleTo("DecodingServer")]
