// The namespaces that the camera plug-ins directly in 006_MideDor/src import ("using") while
// no built file declares them: declared here so that those directives resolve.
namespace Basic.Device.DeviceDiscovery { }
namespace Basic.Utils.IO { }
namespace Gardalor.IpDevices.ConnectionMonitoring { }
namespace Gardalor.IpDevices.DeviceObjects { }
namespace Gardalor.IpDevices.DeviceRegistration { }
namespace Gardalor.PluginSupport.Logging { }
