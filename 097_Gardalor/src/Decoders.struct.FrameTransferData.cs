/*
 * Carries one frame through conversion: input size, bytes and pixel format, the required output
 * type, and output size, bytes, dimensions and format.
 */
using Gardalor;

public struct FrameTransferData
{
	public VideoRequiredTypes RequiredType;

	public Int32Size InputSize;

	public byte[] InputData;

	public Int32Size OutputSize;

	public McPixelFormats InputPixelFormat;

	public byte[] OutputData;

	public int OutputWidth;

	public int OutputHeight;

	public McPixelFormats OutputPixelFormat;
}
