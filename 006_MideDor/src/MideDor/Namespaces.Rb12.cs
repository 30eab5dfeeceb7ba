// The namespaces that 006 MideDor.8.cs (RtpInterleavedReader, brought in by part rb12) imports ("using") while no built
// file declares them: declared here so that those directives resolve.
namespace Basic.Utils.ByteOperation { }
namespace Gardalor.ReportResultCode { }
namespace Basic.Utils.Strings { }
namespace Basic.Security { }
