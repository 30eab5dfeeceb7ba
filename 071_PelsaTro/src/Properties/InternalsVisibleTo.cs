using System.Runtime.CompilerServices;

// Program.cs (the updater's start) is built into the exe BrirarelUpdater and uses the updater's internal classes;
// the tests reach them too.
[assembly: InternalsVisibleTo("BrirarelUpdater")]
[assembly: InternalsVisibleTo("Backend.Tests")]
