// StreamCapabilities (RtspSession.cs's RtspParserBase4.Capabilities), the media kinds an RTSP session found in the description (Reset
// before a DESCRIBE parse, HasVideo/HasAudio/HasMetadata set from its tracks, read to pick the stream type), are
// CameraStreaming's StreamFlags (the same three flags and Reset).
global using StreamCapabilities = CameraStreaming.StreamFlags;
