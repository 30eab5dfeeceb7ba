// Namespaces 036's start file names in its usings that hold no public type of the library.
namespace Gardalor.ClientServer.ClientLib { }
