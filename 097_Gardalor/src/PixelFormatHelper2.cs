/*
 * Converts the decoder's native back buffer into a new frame in the output format
 * (McPixelFormats)4. It reads the source planes and strides, then rounds the width and height up
 * with the 8-pixel alignment. It sizes OutputData for the aligned frame, reusing it when the
 * length already matches, and records the output dimensions and format. The array is pinned while
 * plane pointers are computed inside it, and JpegNativeDecoder.ConvertFrame then writes into those
 * planes.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.PlatformInvoke.FFmpeg;

internal static class PixelFormatHelper2
{
    private const int Alignment = 8;

    // Методы
    internal static void ConvertBackBuffer(ref FrameTransferData transferData, IntPtr decoder)
    {
        var planes = new IntPtr[8];
        var strides = new int[8];
        var sourceFormat = (FFmpegPixelFormat)(-1);
        var sourceWidth = 0;
        var sourceHeight = 0;

        // Any nonzero result from reading the back buffer throws NotSupportedException, which
        // leaves the transfer data unchanged.
        if (LibavNative.GetDecoderBackBufferUnsafe(ref decoder, planes, strides, ref sourceFormat, ref sourceWidth, ref sourceHeight) != 0)
        {
            throw new NotSupportedException();
        }

        var alignedWidth = BitMath.AlignUp(sourceWidth, Alignment);
        var alignedHeight = BitMath.AlignUp(sourceHeight, Alignment);

        var outputFormat = (McPixelFormats)4;
        var bufferSize = LibavNative.CalculateBufferSize(PixelFormatMapper.ToFFmpegPixelFormat(outputFormat), alignedWidth, alignedHeight);
        if ((transferData.OutputData == null) || (transferData.OutputData.Length != bufferSize))
        {
            transferData.OutputData = new byte[bufferSize];
        }
        transferData.OutputWidth = alignedWidth;
        transferData.OutputHeight = alignedHeight;
        transferData.OutputPixelFormat = outputFormat;

        var handle = GCHandle.Alloc(transferData.OutputData, GCHandleType.Pinned);
        try
        {
            var outputPointer = handle.AddrOfPinnedObject();
            var outputPlanes = new IntPtr[8];
            var outputStrides = new int[8];

            // The conversion runs only when the plane layout call returns 0. Otherwise the output
            // dimensions and format set above remain, but no pixels are written.
            if (LibavNative.CalculatePlaneOffsetsAndStrides(outputPointer, PixelFormatMapper.ToFFmpegPixelFormat(outputFormat), alignedWidth, alignedHeight, outputPlanes, outputStrides) == 0)
            {
                JpegNativeDecoder.ConvertFrame(planes, strides, (int)sourceFormat, sourceWidth, sourceHeight, outputPlanes, outputStrides, (int)PixelFormatMapper.ToFFmpegPixelFormat(outputFormat), alignedWidth, alignedHeight);
            }
        }
        finally
        {
            handle.Free();
        }
    }
}
