// The namespace that 006's DeviceHttpClient (the LAPI record search's client) imports ("using") while only out files
// declare it: declared here so that the directive resolves (as IoDriverNamespaces.cs does for other drivers).
namespace Gardalor.ArchiveDownloading.Cgi { }
