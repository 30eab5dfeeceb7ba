// The Ganz drivers' parser namespace, which the Ganz MP-xDN sub-streams import ("using") while no built file declares
// it: declared here so that the directive resolves (as DriverNamespacesMO.cs does for other vendors).
namespace MideDor.DevCon.Ganz.Basic.Parser { }
// The namespaces the Ganz plug-in (IpDevicePlugin3.cs) imports while no built file declares them.
namespace VideoFilters { }
namespace Gardalor.IpDevices.VendorFilters { }
namespace Gardalor.MetadataManagement { }
namespace Gardalor.Config.Resources { }
namespace Gardalor.CustomForms { }
