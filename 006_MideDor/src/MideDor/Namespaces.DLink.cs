// The namespace that CameraConfigClient.2.cs imports ("using") while no built file declares it:
// declared here so that the directive resolves.
namespace Basic.Parsing.TransportLevel.RTSP { }
