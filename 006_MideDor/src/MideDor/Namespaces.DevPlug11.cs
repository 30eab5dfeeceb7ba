// The namespace that the Unic UIP-250HD MPEG-4 driver (006 Mpeg4FrameProvider3.cs, MultipartAvStreamBase.cs, brought in
// by part devPlug11) imports ("using") while no built file declares it: declared here so that the directive resolves.
namespace Basic.Logger { }
