// The namespaces that Dynacolor_DevType_Plugin.cs imports ("using") while no built file declares them:
// declared here so that those directives resolve.
namespace Gardalor.Api { }
namespace Gardalor.IpDevices.Alarms { }
// The namespace that _6e9ol9htrkza.cs imports while no built file declares it.
namespace Gardalor.IpDevices.Control { }
