// FrameProviderBase3, as the 006 camera drivers name the base of their streams (~200 calls in 128 files), is 003's
// LegacyFrameProvider (a CameraStreamBase with a session id, a stream id, start/end ticks and the static frame stamp);
// the drivers' other names for its members are forwarders in LegacyFrameProvider. FrameProviderBase3.cs (an MJPEG base on
// the Aviosys FrameProviderBase2) stays out (README).
global using FrameProviderBase3 = LegacyFrameProvider;
// FrameProviderBase2, the base 006's streams name most (57 files derive from it, ~130 name it), is the same
// LegacyFrameProvider: the same two-parameter constructor, a stream id with its frame counter and a second id with its
// counter (StreamId/FrameIndex/ChannelId/ChannelSequence = sessionId/startTicks/streamId/endTicks), the static frame
// stamp, the frame push; each file uses its names for the hooks and members (README).
global using FrameProviderBase2 = LegacyFrameProvider;
// FrameProviderBase9, the base 39 of 006's streams name, is 003's CameraStreamBase itself (the same two constructors, the
// address/port/credentials, the memory manager, the parser hook, the frame and event pushes; the files use none of
// LegacyFrameProvider's ids); each file uses its names for the hooks (README).
global using FrameProviderBase9 = CameraStreamBase;
