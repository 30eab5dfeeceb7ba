/*
 * Turns a decoder's planar 4:2:0 output into either full-size YCbCr planes or a BGR image.
 * GetRenderedData copies the luma plane as is and writes each chroma sample into a 2x2 block.
 * CopyDecodedData converts the same source to BGR through the native converter. TryLoadFrame runs
 * a decoder, keeps the BGR array and strides it returns, and updates the frame's type flags and
 * decoded data under a lock. Once bgrBytes is set, both output methods work from it instead of the
 * planar source.
 */
using System;
using Gardalor;
using QuabeTec.DecodingSystem;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;

internal abstract class DoublingFrameBase : DecodedFrameBase
{
    public DoublingFrameBase ( IReferencedBytes headerFrame )
        : base( headerFrame )
    {
    }

    public override unsafe byte[] GetRenderedData()
    {
        // When BGR bytes are present they win over the planar source and are converted directly.
        if (bgrBytes != null)
            return ColorConverter.ConvertBgrToYCbCr(bgrBytes, ByteWidth, ByteHeight);

        byte[] source = GetDecodedData();
        if (source == null)
            return null;

        // The source holds a full luma plane, then a quarter-size Cb plane, then Cr. For 640x480,
        // luma is 307200 bytes, each chroma plane is 76800 bytes, and Cr starts at 384000.
        int lumaSize = StoredWidth * StoredHeight;
        int chromaSize = StoredWidth * StoredHeight >> 2;
        // The loop bounds come from ByteWidth and ByteHeight, while the offsets below use
        // StoredWidth as the row stride.
        int chromaWidth = ByteWidth >> 1;
        int chromaHeight = ByteHeight >> 1;

        Guid bufferId = new Guid();

        // With a pool, the output array and its id come from it, and the id is kept for the
        // UpdateBuffer call below.
        if (BuffYCbCr != null)
        {
            yCbCrBytes = BuffYCbCr.AcquireBuffer(ref bufferId);
            YCbCrBufferId = bufferId;
        }

        // The output is three full planes of lumaSize bytes each, so 640x480 gives 921600 bytes.
        int resultSize = lumaSize * 3;
        // A missing or wrongly sized array is replaced, and the pool is told about the new array
        // under the stored id.
        if (yCbCrBytes == null || yCbCrBytes.Length != resultSize)
        {
            yCbCrBytes = new byte[resultSize];

            if (BuffYCbCr != null)
            {
                BuffYCbCr.UpdateBuffer(YCbCrBufferId, yCbCrBytes);
            }
        }

        Buffer.BlockCopy(source, 0, yCbCrBytes, 0, lumaSize);

        // The Cb output starts at lumaSize and the Cr output at twice lumaSize.
        fixed (byte* srcCb = &source[lumaSize], srcCr = &source[lumaSize + chromaSize],
            dstCb = &yCbCrBytes[lumaSize], dstCr = &yCbCrBytes[lumaSize << 1])
        {
            for (int row = 0; row < chromaHeight; row++)
            {
                for (int col = 0; col < chromaWidth; col++)
                {
                    // top is output row 2*row, column 2*col, and bottom is the row under it. With
                    // StoredWidth 640, row 1 and col 3, top is 1286 (row 2, col 6) and bottom is
                    // 1926 (row 3, col 6).
                    int top = (col + row * StoredWidth) << 1;
                    int bottom = (col << 1) + ((row << 1) + 1) * StoredWidth;

                    // Source chroma is read with a row stride of chromaWidth.
                    byte cb = srcCb[col + row * chromaWidth];
                    dstCb[top] = cb;
                    dstCb[top + 1] = cb;
                    dstCb[bottom] = cb;
                    dstCb[bottom + 1] = cb;

                    byte cr = srcCr[col + row * chromaWidth];
                    dstCr[top] = cr;
                    dstCr[top + 1] = cr;
                    dstCr[bottom] = cr;
                    dstCr[bottom + 1] = cr;
                }
            }
        }

        return yCbCrBytes;
    }

    /// <summary>
    /// Returns the cached BGR array if one exists, and otherwise converts the planar source into a
    /// pooled or resized array. It returns null when there is no source or the converter reports a
    /// nonzero result.
    /// </summary>
    public override byte[] CopyDecodedData()
    {
        if (bgrBytes != null)
            return bgrBytes;

        byte[] source = GetDecodedData();
        if (source == null)
            return null;

        Guid bufferId = new Guid();

        if (BuffBgr != null)
        {
            bgrBytes = BuffBgr.AcquireBuffer(ref bufferId);
            BgrBufferId = bufferId;
        }

        ResizeDataBuffer();

        // Only a zero return from the native converter counts as success.
        if (NativeColorConverter.ConvertYCbCr420ToBgr(source, StoredWidth, StoredHeight, bgrBytes) == 0)
            return bgrBytes;

        return null;
    }

    /// <summary>
    /// merged selects TryDecodeFrame over the Raw or Into variants, and partly selects the
    /// overloads that also fill a frame descriptor. An unavailable decoder returns false with no
    /// state touched. needReloadFromUnmanaged is only ever set to true here, never cleared.
    /// </summary>
    protected bool TryLoadFrame(VideoDecoderBase src, bool merged, bool partly, ref bool needReloadFromUnmanaged)
    {
        if (!src.IsAvailable)
            return false;

        VideoRequiredTypes type = SourceRequiredTypes;
        // The descriptor is seeded with the current payload, or null when decodedData is not a
        // byte array.
        var frame = new DecodedFrame2 { Payload = decodedData as byte[] };
        var outPara = new EncodedPacket { Data = bgrBytes, DecodedData = null };
        bool result;

        if (partly)
        {
            result = merged ? src.TryDecodeFrame(undecodedBytes, ref type, ref frame, ref outPara, FrameSize.Empty) :
                src.TryDecodeFrameRaw(undecodedBytes, ref type, ref frame, ref outPara, FrameSize.Empty);
        }
        else
        {
            result = merged ? src.TryDecodeFrame(undecodedBytes, ref type, ref outPara) :
                src.TryDecodeFrameInto(undecodedBytes, ref type, ref outPara);
        }

        // The frame becomes the decoder's output sink whether or not decoding succeeded.
        src.OutputSink = this;

        if (result)
        {
            bgrBytes = outPara.Data;
            ByteWidth = outPara.LineStride;
            ByteHeight = outPara.PlaneStride;

            lock (this)
            {
                // The flags are copied before Invalidate is cleared, so DecodedRequiredTypes still
                // carries it.
                DecodedRequiredTypes = SourceRequiredTypes;

                if (SourceRequiredTypes.HasFlag(VideoRequiredTypes.Invalidate))
                    SourceRequiredTypes &= ~VideoRequiredTypes.Invalidate;

                SetDecodedData(outPara.DecodedData);

                // Only the partial path marks FrameChanged and takes the payload and geometry from
                // the descriptor.
                if (partly)
                {
                    SourceRequiredTypes |= VideoRequiredTypes.FrameChanged;

                    decodedData = frame.Payload;
                    InitializeFromFrames(frame.Size, frame.PixelFormat, frame.DisplaySize);
                }

                if (outPara.Flags != 0)
                    needReloadFromUnmanaged = true;
            }
        }

        return result;
    }
}
