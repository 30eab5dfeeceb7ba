// The empty namespaces the usings of AbusTvipPlugin.cs and its StreamInfoService.cs name (nothing is declared in them).
namespace Basic.Device.Camera { }
namespace Basic.NetworkCommunications { }
namespace Gardalor.RealTimeFrameProviding.PipeFramePrepareServices { }
