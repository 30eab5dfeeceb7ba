// The namespaces that the files of 089_Common import ("using") and that no class of the build stands in yet:
// declared here so that those directives resolve.
namespace Gardalor.ScheduledReports.Common { }
