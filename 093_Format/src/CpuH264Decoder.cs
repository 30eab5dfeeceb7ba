/*
 * Adapts the CPU path of Codec to the H264DecoderBase contract: InitDecoder hands the stream's
 * initialization bytes to Codec.InitCpu, and DecodeCore runs Codec.DecodeBuffer on each input
 * buffer, then fills the output frame from the codec's reported width, height and PixelFormat.
 * Both overrides catch every exception, log it with a hint to try another decoder for the stream,
 * and report failure through their return value (0 or false) instead of throwing.
 */
using System;
using QuabeTec.CodecWrapper;

using Gardalor;

internal class CpuH264Decoder : H264DecoderBase
{
    public CpuH264Decoder(ICodecWrapperDecoderFabric decoderFabric, DecodingSubscriberParams decodingSubscriberParams)
        : base(decoderFabric, decodingSubscriberParams)
    {
        // The base constructor has already received decodingSubscriberParams by the time this
        // check runs, so a null value is rejected only after the base constructor has finished.
        if (decodingSubscriberParams == null)
        {
            throw new ArgumentNullException("decodingSubscriberParams");
        }
    }

    protected override int InitDecoder(byte[] infoByteBuffer)
    {
        // Stays 0 when InitCpu throws, so callers see the same failure value whether
        // initialization fails by result or by exception.
        int inited = 0;

        try
        {
            inited = Codec.InitCpu(infoByteBuffer);
        }
        catch (Exception exception)
        {
            Logger.Error(exception, "Невозможно инициализировать специальный декодер H264 с данной инициализирующей информацией. Попробуйте использовать альтернативный декодер для данного потока");
        }

        return inited;
    }

    protected override bool DecodeCore(IReferencedBytes currentInputRefData, ref VideoRequiredTypes currentVideoRequiredTypes, ref DecodedFrame outDecodedFrame, ref BlockCounts decoderCustomInformation, FrameSize frameResolution)
    {
        var decoded = false;

        try
        {
            // The flag is taken before DecodeBuffer gets currentVideoRequiredTypes by ref, and it
            // alone decides whether the block copy further down runs.
            bool calculate = TryConsumeFlag(ref currentVideoRequiredTypes);

            decoded = Codec.DecodeBuffer(true,
                currentInputRefData,
                ref currentVideoRequiredTypes,
                ref outDecodedFrame.Buffer,
                ref decoderCustomInformation.Data);

            if (decoded)
            {
                // Size and SourceSize both come from the codec's current dimensions, so the two
                // are always equal for frames from this decoder.
                outDecodedFrame.Size = new FrameSize(Codec.FrameWidth,
                    Codec.FrameHeight);

                outDecodedFrame.SourceSize = new FrameSize(Codec.FrameWidth,
                    Codec.FrameHeight);

                outDecodedFrame.PixelFormat = PixelFormat;

                if (calculate)
                {
                    CopyFrame(ref currentVideoRequiredTypes,
                        ref outDecodedFrame.Buffer,
                        ref decoderCustomInformation.Data);

                    // Block counts are written only when the flag was taken; otherwise
                    // decoderCustomInformation keeps whatever CountX and CountY it came in with.
                    decoderCustomInformation.CountX = Codec.Blcountx;
                    decoderCustomInformation.CountY = Codec.Blcounty;
                }
            }
        }
        catch (Exception exception)
        {
            Logger.Error(exception, "Невозможно продекодировать данный поток H264. Попробуйте использовать альтернативный декодер для данного потока");
        }
        return decoded;
    }
}
