// The namespaces that the files of 004_PeopleCounting import ("using") and that no class of the build stands in yet:
// declared here so that those directives resolve.
namespace PeopleCounting.Server.Settings { }
