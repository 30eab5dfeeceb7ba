// Namespaces the Arecont Vision plug-in and its two video streams (006 ArecontVisionPlugin.cs, ArecontJpegStream.cs,
// ArecontRtspStream.cs) open; nothing in the build declares a type in them.
namespace Gardalor.IpDevices.Codecs.VideoStreamTypes.H26x { }
namespace Gardalor.IpDevices.Codecs.VideoStreamTypes.Mjpeg { }
namespace Gardalor.IpDevices.Codecs.VideoStreamTypes.Mpeg { }
namespace Gardalor.IpDevices.Detection { }
namespace Gardalor.IpDevices.FormatProcessing { }
namespace MideDor.DevCon.Arecont.Detection { }
namespace Basic.Loggers { }
namespace Basic.Parsers.Http { }
