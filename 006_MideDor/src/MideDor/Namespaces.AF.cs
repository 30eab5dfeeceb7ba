// The namespaces that top-level 006 files of the range 0-9/A-F import ("using") while no built file declares them
// (006_MideDor/src/MideDor/Namespaces.cs holds the subfolders' ones): declared here so that those directives resolve.
namespace Basic.Streaming { }
namespace Basic.Web { }
namespace Gardalor.Common.Util { }
namespace Gardalor.RealTimeFrameProviding.StreamBuilder.Module.Common { }
namespace Gardalor.RealTimeFrameProviding.StreamBuilder.Module.Factories { }
namespace Gardalor.RealTimeFrameProviding.StreamBuilder.Module.Util { }
namespace MideDor.DevCon.SyleBex.Models.Sylebex_CoProi20DA1RP.Detection { }
