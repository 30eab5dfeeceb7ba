// The namespaces that Dynacolor_DevType_Plugin.cs (part devPlug3) imports ("using") while no built file declares them:
// declared here so that those directives resolve.
namespace Gardalor.Api { }
namespace Gardalor.IpDevices.Alarms { }
