// The namespace that the Vivotek IO driver (Gardalor/IpDevices/IO) imports ("using") while only out files declare it:
// declared here so that the directive resolves (as Gardalor/IoDriverNamespaces.cs does for other drivers).
namespace Gardalor.IpDevices.Cameras { }
