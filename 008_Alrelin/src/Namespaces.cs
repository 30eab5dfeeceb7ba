// The namespaces that the files of 008_Alrelin import ("using") and that no class of the build stands in yet:
// declared here so that those directives resolve.
namespace Gardalor.Framework { }
namespace Gardalor.Drivers { }
namespace Gardalor.Plug.Vidix.Applied { }
namespace Gardalor.Core { }
namespace CommonTools.Algorithms.Extensions { }
