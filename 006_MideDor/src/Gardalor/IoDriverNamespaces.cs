// The namespaces that 006's alarm/IO drivers import ("using") while no built file declares them: declared here so that
// those directives resolve (as DriverNamespacesMO.cs does for the drivers of files M to O).
namespace Gardalor.Types { }
