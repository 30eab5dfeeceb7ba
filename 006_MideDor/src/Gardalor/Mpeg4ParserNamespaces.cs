// The namespaces that 006's MPEG-4 frame parsers import ("using") while no built file declares them: declared here so
// that those directives resolve.
namespace Basic.Types { }
namespace Basic.CommonStructsAndTypes { }
namespace Gardalor.FrameStreamingPlugins { }
namespace Gardalor.Frames.Ids { }
