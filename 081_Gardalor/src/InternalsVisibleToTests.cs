// The client-server classes are internal; the test project reaches them through this.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Backend.Tests")]
