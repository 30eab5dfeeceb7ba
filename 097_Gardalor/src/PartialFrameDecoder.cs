/*
 * Decodes compressed video frames through a shared codec decoder and exposes the result as BGR or
 * YCbCr 4:2:0 bytes. Callers first bring the codec into the state set by the init bytes with
 * ApplyReferenceBytes, then call DecodeFrameInternal, which fails while the codec is
 * uninitialized. A successful decode replaces blocksData, the pixel format, the render size and
 * the frame size under a lock on this instance. GetProcessedBytes and GetRawBytes then either
 * alias blocksData when its format already matches or convert it once into a cached buffer.
 */
using System;

using Gardalor;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.DecodingSystem;
using QuabeTec.Frames;
using Gardalor.Util;

internal abstract class PartialFrameDecoder : FrameImageDecoder
{
    protected PartialFrameDecoder(IReferencedBytes bytes) : base(bytes) { }

    public override FrameTypes FrameType => FrameTypes.Video;

    public override Boolean IsAvailable => CanDecode(FrameDecodings.Partly);

    public override DecodeStatus DecodePartly()
    {
        return Decode(FrameDecodings.Partly);
    }

    public override Byte[] GetProcessedBytes()
    {
        // Once bgrData is set, later calls return it without looking at blocksData again.
        if (bgrData != null)
        {
            return bgrData;
        }

        if (blocksData == null)
        {
            return null;
        }
        
        if (PixelFormat == McPixelFormats.Rgb24)
        {
            // The returned array is blocksData itself, not a copy, so the two fields share one
            // buffer.
            return bgrData = blocksData;
        }

        if (PixelFormat == McPixelFormats.Yuv420)
        {
            PrepareBgrBuffer();

            // Converts the 4:2:0 data at render size into the bgrData buffer that PrepareBgrBuffer
            // set up.
            JpegNativeDecoder.ConvertYCbCr420ToBgr(
                blocksData,
                RenderWidth,
                RenderHeight,
                bgrData);

            return bgrData;
        }

        return null;
    }

    public override Byte[] GetRawBytes()
    {
        // Cached in the same way as bgrData, with YUV data aliased and RGB data converted.
        if (yCbCrData != null)
        {
            return yCbCrData;
        }

        if (blocksData == null)
        {
            return null;
        }

        if (PixelFormat == McPixelFormats.Yuv420)
        {
            return yCbCrData = blocksData;
        }

        if (PixelFormat != McPixelFormats.Rgb24)
        {
            return null;
        }

        PrepareYCbCrBuffer();

        ByteSlicer.ConvertBgrToYuv420(
            blocksData,
            RenderWidth,
            RenderHeight,
            yCbCrData);

        return yCbCrData;
    }

    protected void ApplyReferenceBytes(VideoDecoder castFrameMessage, Byte[] bytes)
    {
        // Reinitializing only when the codec is uninitialized or holds different init bytes lets
        // the frames that share those bytes reuse its state.
        if (!castFrameMessage.IsInitialized ||
            !EqualityHelper.AreBytesEquals(castFrameMessage.SpecInitData, bytes))
        {
            castFrameMessage.Initialize(bytes);
        }
    }

    protected DecodeStatus DecodeFrameInternal(
        VideoDecoder castFrameMessage,
        VideoCodecFrameType frameType)
    {
        if (!castFrameMessage.IsInitialized)
        {
            return DecodeStatus.Fail;
        }
        
        if (BlocksBuffers != null)
        {
            lock (this)
            {
                // Takes the output buffer from the pool under the same lock that later guards the
                // result fields.
                blocksData = BlocksBuffers.Acquire();
            }
        }

        VideoPacket visualQuant = new VideoPacket(
            SourceBytes,
            frameType);

        VideoFormatInfo formatInfo = new VideoFormatInfo(
            OutputSize,
            InputRequirement);

        // InputData is null when acquiredItem is not a byte array. The struct goes in by ref so
        // the codec can write its results back into it.
        FrameTransferData getVisual = new FrameTransferData
            {
                InputData = acquiredItem as Byte[],
                OutputData = blocksData,
                OutputPixelFormat = PixelFormat
            };

        DecodeStatus status;

        // Each of I-, P- and B-frames uses a different codec entry point, and any other frame type
        // throws.
        if (frameType == VideoCodecFrameType.Iframe)
        {
            status = castFrameMessage.Decode(visualQuant, formatInfo, ref getVisual);
        }
        else if (frameType == VideoCodecFrameType.Pframe)
        {
            status = castFrameMessage.DecodeFrame(visualQuant, formatInfo, ref getVisual);
        }
        else if (frameType == VideoCodecFrameType.Bframe)
        {
            status = castFrameMessage.DecodeAndFlush(visualQuant, formatInfo, ref getVisual);
        }
        else
        {
            throw new ArgumentOutOfRangeException("videoCodecFrameType");
        }

        // OutputSink is set whatever the status, even after a failed decode.
        castFrameMessage.OutputSink = this;

        if (status == DecodeStatus.Success)
        {
            lock (this)
            {
                OutputRequirement = getVisual.RequiredType;
                acquiredItem = getVisual.InputData;

                // The output size becomes Width and Height, and the input size becomes the
                // reference size.
                SetFrameSize(
                    getVisual.OutputSize,
                    getVisual.InputPixelFormat,
                    getVisual.InputSize);

                blocksData = getVisual.OutputData;
                PixelFormat = getVisual.OutputPixelFormat;
                RenderWidth = getVisual.OutputWidth;
                RenderHeight = getVisual.OutputHeight;

                if (BlocksBuffers != null)
                {
                    BlocksBuffers.Update(blocksData);
                }
            }
        }

        return status;
    }
}
