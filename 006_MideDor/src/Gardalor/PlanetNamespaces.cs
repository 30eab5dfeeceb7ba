// The empty namespaces the usings of PlanetCameraPlugin.cs and its driver MjpegHttpSubStream.cs name (nothing is
// declared in them).
namespace Gardalor.Frames.Sf { }
namespace Timings { }
// The planet ONVIF driver's (2872C5B1-..._planet.mjpeg.cs) empty namespace.
namespace Gardalor.Frames.Factions { }
