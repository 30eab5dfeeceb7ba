// The namespaces that top-level 006 files of the range P-R import ("using") while no built file declares them
// (006_MideDor/src/MideDor/Namespaces.cs holds the subfolders' ones): declared here so that those directives resolve.
namespace MideDor.DevCon.Romb.Models._0712.Video { }
// WatchMasterIpPlugin.cs
namespace Gardalor.CctvProviderFramework.DeviceFactories { }
// RombPlugin.cs's drivers (MjpegStream4.cs, HttpAsyncWorker.cs, StreamProviderBase.cs, CameraFrameProvider.cs)
namespace Gardalor.Debugging { }
namespace Gardalor.RealTimeFrameProviding.CommonClasses { }
namespace Gardalor.Config.Stream { }
namespace Basic.Utils.Source { }
namespace Basic.Utils.Array { }
namespace MideDor.Jsn { }
