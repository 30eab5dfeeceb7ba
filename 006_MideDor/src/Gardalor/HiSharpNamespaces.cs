// The namespaces that the HI SHARP plug-in (DeviceRegistrationPlugin2.cs) and its archive stream
// (TimezoneArchiveStream.cs) import ("using") while no file declares them and nothing from them is used: declared here
// so that those directives resolve (as OmnyNamespaces.cs does).
namespace Gardalor.IpDevices.Archive { }
namespace Gardalor.IpDevices.CamerasManager { }
namespace Gardalor.IpDevices.CamerasManager.Streaming { }
namespace Gardalor.Manufacturers.LG { }
