// The empty namespaces the usings of PlanetCameraPlugin.cs and its driver MjpegHttpSubStream.cs name (nothing is
// declared in them).
namespace Gardalor.Frames.Sf { }
namespace Timings { }
