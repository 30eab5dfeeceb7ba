// ArchiveStreamSettings, the RTSP settings 28 out 006 files make (new ArchiveStreamSettings(conParams[, subParams])) and
// hand to their RTSP sessions from the streams' transport hooks, is 003's RtspStreamSettings (the same constructors, the
// same VideoFormat/connection settings; ArchiveStreamBase4.cs and ConceptArchiveStream.cs name RtspStreamSettings
// directly).
global using ArchiveStreamSettings = RtspStreamSettings;
// ArchiveFrameDecoder, the video assembler 13 out 006 streams make on the memory manager (its frame event and its feed of
// a chunk or bytes with the frame-end flag and the codec), is 003's VideoStreamDecoder, as FrameAssembler3 is; a built file
// calls the event and the feed by VideoStreamDecoder's names. The one made on sub-stream parameters with an image request
// (Gardalor.Admin.AplaProject.Camera.Plugin.cs) is another thing, not joined.
global using ArchiveFrameDecoder = VideoStreamDecoder;
// ArchiveFragmentProviderBase, the base of the out 006 fragment searches (made on the connection parameters, one
// override giving the fragments of a UTC range, under each file's own name), is 003's ArchiveFragmentProvider, as
// ArchiveProviderBase is (DeviceFrameworkNames.cs); a built one's override is GetArchiveFragments.
global using ArchiveFragmentProviderBase = ArchiveFragmentProvider;
