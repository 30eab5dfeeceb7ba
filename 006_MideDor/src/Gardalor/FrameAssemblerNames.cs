// FrameAssembler3, the video assembler ~45 of 006's streams name, is 003's VideoStreamDecoder: the same constructor on the
// memory manager, the same feed of a payload (bytes, bytes with offset and count, a chunk or referenced bytes) with the
// frame-end flag and the codec, the same RawVideoFrame delegate and reset; its context (IFrameContext, made per stream as
// ChunkQueue/DefaultChunkPool/ByteChunkQueue/ChunkBuffer) is the codec, VideoCodec2
// (H264VideoCodec/RawVideoCodec/PlainVideoCodec/JpegVideoCodec); each file uses their member names (README).
global using FrameAssembler3 = VideoStreamDecoder;
global using IFrameContext = VideoCodec2;
