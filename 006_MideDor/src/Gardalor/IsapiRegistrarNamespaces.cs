// The namespaces that 006's ISAPI camera registrar (CameraRegistrar.2.cs) and its drivers (the alert stream of
// 12-...VeldedorAlertStream.cs, PSIA_Archive_HlskVsn5_1_DevCon.cs) import ("using") while no built file declares them:
// declared here so that those directives resolve (as DriverNamespacesMO.cs does for files M to O).
namespace Gardalor.IpDevices.AudioCodecs { }
namespace Gardalor.IpDevices.ProtocolCommandFormats { }
namespace Gardalor.IpDevices.ProtocolCommands { }
namespace Gardalor.IpDevices.Responsing { }
namespace Gardalor.RealTimeFrameProviding.H264 { }
namespace Gardalor.RealTimeFrameProviding.H265 { }
namespace Basic.Device.Discovery.Finders.UpnpSSDP { }
namespace MideDor.DevCon.PSIA.Detection { }
namespace Gardalor.IpDevices.Storage.Search { }
// The DS-K1T terminal's analyst stream (BuiltInAnalystSubStream.cs) imports these too.
namespace Basic.Code { }
namespace Basic.ComponentModel { }
namespace Basic.StateManaging { }
namespace Basic.Utility { }
namespace Gardalor.RealTimeFrameProviding.FrameReceiving.Jpeg { }
namespace Gardalor.RealTimeFrameProviding.EventReceiving.Macroscop { }
