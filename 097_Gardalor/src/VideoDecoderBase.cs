/*
 * Abstract video decoder that adds public fields for the pixel buffer, size, pixel format and
 * target size, and requires two decode entry points named for software and IPP scaling.
 */
using Gardalor;
using QuabeTec.Decoders.Video.Common;

internal abstract class VideoDecoderBase : VideoDecoder
{
	public byte[] pixelBuffer;
	public Int32Size size;
	public McPixelFormats pixelFormat;
	public Int32Size targetSize;

	public abstract DecodeStatus DecodeUsingSwScale(
		VideoPacket stateData,
		VideoFormatInfo frameInfo,
		ref FrameTransferData decodedFrame);

	public abstract DecodeStatus DecodeUsingIppScale(
		VideoPacket stateData,
		VideoFormatInfo frameInfo,
		ref FrameTransferData decodedFrame);
}
