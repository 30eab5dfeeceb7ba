/// <summary>
/// The H.264 decoders (FFmpeg's and IPP's), as the H.264 frames (BFrameDecoder and the other VideoFrameDecoderBase
/// frames) take them: a frame of the stream is decoded with one of these or not at all.
/// </summary>
public abstract class BFrameData : VideoDecoder
{
}

/// <summary>
/// The H.265 decoders, as the H.265 frames (FullBFrameDecoder and the other FullFrameDecoderBase frames) take them.
/// </summary>
public abstract class FullBFrameData : VideoDecoder
{
}
