/*
 * Base for frame decoders that run a video decoder into a pooled output buffer and then expose the
 * result in two pixel layouts. DecodeFrame takes the output buffer, builds a packet and a transfer
 * record, and picks one of four decoder entry points by frame type and mode. On success it
 * publishes size, format and buffer under a lock on the instance. GetRawBytes and
 * GetProcessedBytes read that buffer later. Each returns it directly when it already has the
 * wanted layout, or converts it into a cached array, so both yield data only after a successful
 * decode.
 */
using System;

using Gardalor;
using QuabeTec.DecodingSystem;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.Frames;

abstract class FrameDecoderBase : FrameImageDecoder
{
    #region Конструкторы

    protected FrameDecoderBase(IReferencedBytes bytes)
        : base(bytes)
    {
    }

    #endregion

    #region Переопределенные члены

    /// <summary>
    /// Returns 4:2:0 YUV bytes. When the decoded buffer is already Yuv420 it is returned as is,
    /// Rgb24 is converted from BGR, and any other format or a missing buffer yields null.
    /// </summary>
    public override Byte[] GetRawBytes()
    {
        if (yCbCrData != null)
            return yCbCrData;
        var source = blocksData;
        if (source == null)
            return null;
        // The decoded array itself becomes the cached result, so nothing is copied.
        if (PixelFormat == McPixelFormats.Yuv420)
            return yCbCrData = source;
        if (PixelFormat != McPixelFormats.Rgb24)
            return null;
        // This has to give yCbCrData a target array before the conversion writes into it.
        PrepareYCbCrBuffer();
        ByteSlicer.ConvertBgrToYuv420(source, RenderWidth, RenderHeight, yCbCrData);
        return yCbCrData;
    }

    /// <summary>
    /// Mirror of GetRawBytes for BGR output: Rgb24 is returned as is, Yuv420 is converted, and
    /// anything else yields null.
    /// </summary>
    public override Byte[] GetProcessedBytes()
    {
        if (bgrData != null)
            return bgrData;
        var source = blocksData;
        if (source == null)
            return null;
        if (PixelFormat == McPixelFormats.Rgb24)
            return bgrData = source;
        if (PixelFormat != McPixelFormats.Yuv420)
            return null;
        PrepareBgrBuffer();
        JpegNativeDecoder.ConvertYCbCr420ToBgr(source, RenderWidth, RenderHeight, bgrData);
        return bgrData;
    }

    #endregion

    #region Методы

    /// <summary>
    /// Returns Fail without touching any state if the decoder is not initialized. In picture mode,
    /// I-frames go to Decode and P-frames to DecodeFrame, and the decoder may fill image.InputData
    /// with the picture. Otherwise the transfer record is seeded from the decoder's own buffer,
    /// size and format fields, and the SwScale or IppScale path is called.
    /// </summary>
    protected DecodeStatus DecodeFrame(VideoDecoderBase decoder, Boolean iFrame, Boolean forCalcPicture = true)
    {
        if (!decoder.IsInitialized)
            return DecodeStatus.Fail;

        // The pool hands out a fresh output buffer under the instance lock, the same lock that
        // guards publishing below.
        if (BlocksBuffers != null)
            lock (this)
                blocksData = BlocksBuffers.Acquire();

        var frameType = iFrame ? VideoCodecFrameType.Iframe : VideoCodecFrameType.Pframe;

        var frame = new VideoPacket(SourceBytes, frameType);
        var image = new FrameTransferData
        {
            InputData = acquiredItem as byte[],
            OutputData = blocksData,
            OutputPixelFormat = PixelFormat
        };

        DecodeStatus result;

        if (forCalcPicture)
        {
            var request = new VideoFormatInfo(Int32Size.Empty, InputRequirement);

            result = iFrame
                ? decoder.Decode(frame, request, ref image)
                : decoder.DecodeFrame(frame, request, ref image);
        }
        else
        {
            var request = new VideoFormatInfo(Int32Size.Empty, InputRequirement);
            image.InputData = decoder.pixelBuffer;
            image.OutputSize = decoder.size;
            image.InputPixelFormat = decoder.pixelFormat;
            image.InputSize = decoder.targetSize;

            result = iFrame
                ? decoder.DecodeUsingSwScale(frame, request, ref image)
                : decoder.DecodeUsingIppScale(frame, request, ref image);

            // The values are copied back whether or not decoding succeeded, so the decoder keeps
            // whatever buffer and sizes the call left in the record.
            decoder.pixelBuffer = image.InputData;
            decoder.size = image.OutputSize;
            decoder.pixelFormat = image.InputPixelFormat;
            decoder.targetSize = image.InputSize;
        }

        // Only success changes frame state. On failure blocksData keeps the array acquired above
        // and Update is not called.
        if (result == DecodeStatus.Success)
        {
            lock (this)
            {
                OutputRequirement = image.RequiredType;
                RenderWidth = image.OutputWidth;
                RenderHeight = image.OutputHeight;

                blocksData = image.OutputData;
                PixelFormat = image.OutputPixelFormat;
                if (BlocksBuffers != null)
                    BlocksBuffers.Update(blocksData);

                // Only picture mode keeps the returned picture array, which becomes InputData on
                // the next call, and records its size and format.
                if (forCalcPicture)
                {
                    acquiredItem = image.InputData;
                    SetFrameSize(image.OutputSize, image.InputPixelFormat, image.InputSize);
                }
            }
        }

        return result;
    }

    #endregion
}
