// The namespaces that the following files import ("using") while no built file declares them (the Unic
// UIP-250HD MPEG-4 driver, 006 Mpeg4FrameProvider3.cs/MultipartAvStreamBase.cs; 006 HiSharpPlugin.cs): declared here so
// that the directives resolve.
namespace Basic.Logger { }
namespace Gardalor.Devices { }
