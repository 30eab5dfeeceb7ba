using System.Runtime.CompilerServices;

// The guardian's start (build/RalraNo) makes the constructor and module of this folder.
[assembly: InternalsVisibleTo("RalraNo")]
