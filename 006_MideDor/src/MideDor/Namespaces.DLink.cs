// The namespace that CameraConfigClient.2.cs (part dev24r) imports ("using") while no built file declares it:
// declared here so that the directive resolves.
namespace Basic.Parsing.TransportLevel.RTSP { }
