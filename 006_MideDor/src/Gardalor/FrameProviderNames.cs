// FrameProviderBase3, as the 006 camera drivers name the base of their streams (~200 calls in 128 files), is 003's
// LegacyFrameProvider (a CameraStreamBase with a session id, a stream id, start/end ticks and the static frame stamp);
// the drivers' other names for its members are forwarders in LegacyFrameProvider. The first commit's
// FrameProviderBase3.cs (an MJPEG base on the Aviosys FrameProviderBase2) stays out (README, part fpb3).
global using FrameProviderBase3 = LegacyFrameProvider;
