/*
 * Frames whose decoder produces BGR directly, with YCbCr derived from that BGR only when asked for
 * and then cached. TryLoadFrame takes a pooled BGR buffer, decodes into it with the current
 * ColorMode, and records the strides. It then hands the array back to the pool and, when the
 * decoder's flags request YCbCr, builds those planes and stores them as the decoded data.
 * HasDecodedData checks the Partly level, while IsPartlyDecoded requests a Full decode.
 */
using System;
using Gardalor;
using QuabeTec.DecodingSystem;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;

public abstract class ScaledDecodedFrameBase : DecodedFrameBase
{
    protected ScaledDecodedFrameBase ( IReferencedBytes headerFrame )
        : base( headerFrame )
    {
    }

    public override FrameTypes FrameType
    {
        get
        {
            return FrameTypes.Video;
        }
    }

    public override bool HasDecodedData
    {
        get { return IsDecodedIn(FrameDecodings.Partly); }
    }

    public override bool IsPartlyDecoded()
    {
        return TryDecode(FrameDecodings.Full);
    }

    public override byte[] GetRenderedData()
    {
        // With no BGR there is nothing to convert.
        if (bgrBytes == null)
            return null;

        Guid bufferId = new Guid();

        // While yCbCrBytes stays set, later calls return it without converting again.
        if (yCbCrBytes == null)
        {
            if (BuffYCbCr != null)
            {
                yCbCrBytes = BuffYCbCr.AcquireBuffer(ref bufferId);
                YCbCrBufferId = bufferId;
            }

            // The array is passed by ref, so the converter may fill the acquired array or replace
            // it. Whichever array results is then registered with the pool.
            ColorConverter.ConvertBgrToYCbCr(bgrBytes, ByteWidth, ByteHeight, ref yCbCrBytes);

            if (BuffYCbCr != null)
            {
                BuffYCbCr.UpdateBuffer(YCbCrBufferId, yCbCrBytes);
            }
        }

        return yCbCrBytes;
    }

    public override byte[] CopyDecodedData()
    {
        // Returns the BGR array itself, or null before any decode.
        return bgrBytes;
    }

    protected override void ReleaseBuffers()
    {
        base.ReleaseBuffers();
        DecodedData = null;
    }

    protected void ApplyRequestBytes(ScaledFrameDecoder src, byte[] bf)
    {
        if (!src.IsAvailable || !EqualityHelper.AreBytesEquals(src.SpecInitData, bf))
            src.Initialize(bf);
    }

    protected bool TryLoadFrame ( ScaledFrameDecoder src, bool merged )
    {
        if (!src.IsAvailable)
            return false;

        Guid bufferId = new Guid();

        // Taking the lock keeps bgrBytes and BgrBufferId changing together.
        if (BuffBgr != null)
        {
            lock (this)
            {
                bgrBytes = BuffBgr.AcquireBuffer(ref bufferId);
                BgrBufferId = bufferId;
            }
        }

        VideoRequiredTypes type = SourceRequiredTypes;
        var frame = new DecodedFrame2 { Payload = decodedData as byte[] };
        var outPara = new EncodedPacket { Data = bgrBytes };
        var result = merged ? src.TryDecodeFrame(undecodedBytes, ref type, ref frame, ref outPara, ColorMode) :
            src.TryDecodeFrameRaw(undecodedBytes, ref type, ref frame, ref outPara, ColorMode);

        src.OutputSink = this;

        if (result)
        {
            ByteWidth = outPara.LineStride;
            ByteHeight = outPara.PlaneStride;
            bgrBytes = outPara.Data;

            lock (this)
            {
                // Here the flags come from the decoder-updated type, not from SourceRequiredTypes.
                DecodedRequiredTypes = type;

                if (BuffBgr != null)
                {
                    BuffBgr.UpdateBuffer(BgrBufferId, bgrBytes);
                }

                // GetRenderedData runs inside the same lock, which works because Monitor locks are
                // re-entrant.
                if (DecodedRequiredTypes.HasFlag(VideoRequiredTypes.YCbCr))
                    yCbCrBytes = GetRenderedData();

                if (DecodedRequiredTypes.HasFlag(VideoRequiredTypes.YCbCr))
                    SetDecodedData(yCbCrBytes);

                // Every successful decode takes the payload and geometry from the descriptor.
                decodedData = frame.Payload;
                InitializeFromFrames(frame.Size, frame.PixelFormat, frame.DisplaySize);
            }
        }

        return result;
    }
}
