// The namespaces that 006's Kedacom plug-in and PTZ controller (KedacomPlugin.cs, KedacomPtzController.cs) import while no
// built file declares them: declared here so that those directives resolve (as DriverNamespacesMO.cs does).
namespace Gardalor.IpDevices.CameraCapabilities { }
namespace Gardalor.IpDevices.DefaultsProviding { }
namespace Gardalor.IpDevices.Discovery.EndpointResolving { }
namespace Gardalor.IpDevices.ServiceModel { }
namespace Gardalor.IpDevices.ServiceModel.Helpers { }
namespace Basic.Device.Storage.Enums { }
