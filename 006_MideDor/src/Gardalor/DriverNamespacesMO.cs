// The namespaces that 006's drivers of files M to O import ("using") while no built file declares them: declared here so
// that those directives resolve (as Mpeg4ParserNamespaces.cs does for the MPEG-4 parsers).
namespace MideDor.DevCon.Huviron.Basic.RTP.Core { }
namespace Basic.Utils.Media { }
