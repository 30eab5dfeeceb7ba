// The namespaces that 006's RTSP streams on the built RtspFrameProvider import ("using") while no built file declares
// them: declared here so that those directives resolve (as DriverNamespacesMO.cs does for the drivers of files M to O).
namespace Gardalor.Camera.FrameProducing { }
namespace Gardalor.Camera.FrameProducing.Internal { }
namespace Gardalor.Camera.FrameProducing.Onvif { }
namespace Gardalor.Camera.FrameProducing.Onvif.Protocol.Events { }
namespace Gardalor.RTSP { }
