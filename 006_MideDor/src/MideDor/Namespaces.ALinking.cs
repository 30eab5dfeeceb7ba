// The namespaces that the ALinking plug-in (006 ALinkingPlugin.cs) imports ("using") while
// no built file declares them: declared here so that those directives resolve.
namespace Basic.CommonUtil { }
namespace Basic.Config.SettingsComparing { }
namespace Basic.Config.SettingsComparing.Numeric { }
namespace Basic.Config.Violations { }
namespace Basic.Device.Discovery.Verificators.Http { }
namespace Gardalor.Config.Binary { }
namespace Gardalor.Config.CameraConfig.Devices { }
namespace Gardalor.Config.XmlCompiler { }
namespace Gardalor.IpDevices.Data.OnvifServices { }
namespace Gardalor.IpDevices.Errors { }
namespace Gardalor.IpDevices.NetworkPorts.AuxDevice { }
namespace Gardalor.IpDevices.Onvif { }
namespace Gardalor.IpDevices.RtspStreaming { }
namespace Gardalor.IpDevices.StreamingCapabilities { }
namespace Gardalor.IpDevices.Veldedor.OnvifServices { }
namespace Gardalor.PacketLogging { }
