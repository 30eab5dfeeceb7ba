// The namespaces that the files of 094_MonitoringClient import ("using") and that no class of the build stands in:
// declared here so that those directives resolve.
namespace Gardalor.GUISDK { }
