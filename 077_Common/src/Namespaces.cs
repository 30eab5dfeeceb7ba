// A namespace that 077's scheduled report settings import ("using") and that no class of the build stands in yet:
// declared here so that the directive resolves.
namespace Gardalor.ScheduledReports.Common { }
