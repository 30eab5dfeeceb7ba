/*
 * Turns a raw video frame into a decodable frame object chosen by codec and frame kind.
 * CompileVideoFrame checks MJPEG first, then, for codecs whose frames depend on other frames,
 * tries H.264, HEVC, MPEG-4 and MxPEG in that order. Each codec helper wraps the frame's undecoded
 * referenced bytes, and the MPEG-4, H.264 and HEVC intra-frame decoders also receive the frame's
 * SpecInitData as ReferenceBytes.
 */
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

internal static class VideoFrameCompiler
{
    public static DecodableFrame CompileVideoFrame(RawFrameWrapper rawFrame)
    {
        if (rawFrame.IsMjpeg())
            return CompileMjpegFrame(rawFrame);

        if (rawFrame.IsVideoCodecWithDependencies())
        {
            if (rawFrame.IsH264)
                return CompileH264Frame(rawFrame);
            if (rawFrame.IsHevc())
                return CompileHevcFrame(rawFrame);
            if (rawFrame.IsMpeg4())
                return CompileMpeg4Frame(rawFrame);
            if (rawFrame.IsMxPeg())
                return CompileMxPegFrame(rawFrame);
        }

        // Null is also returned for a dependent codec that none of the four checks recognises, so
        // callers must handle a null frame.
        return null;
    }

    private static DecodableFrame CompileMjpegFrame(RawFrameWrapper rawFrame)
    {
        IReferencedBytes referencedBytes = rawFrame.UndecodedRefData;
        // Tells MjpegFrame whether the raw frame is the RawNMJPEGFrame variant.
        bool isNetQuakeFrame = rawFrame.Frame is RawNMJPEGFrame;
        return new MjpegFrame(referencedBytes, isNetQuakeFrame);
    }

    private static DecodableFrame CompileMxPegFrame(RawFrameWrapper rawFrame)
    {
        DecodableFrame frame;
        var referencedBytes = rawFrame.UndecodedRefData;

        // Only a RawMxPegIFrame gets the I-frame decoder; every other MxPEG frame gets the P-frame
        // decoder.
        if (rawFrame.Frame is RawMxPegIFrame)
            frame = new IFrameDecoder(referencedBytes);
        else
            frame = new PFrameDecoder(referencedBytes);

        return frame;
    }

    private static DecodableFrame CompileMpeg4Frame(RawFrameWrapper rawFrame)
    {
        DecodableFrame frame;
        IReferencedBytes referencedBytes = rawFrame.UndecodedRefData;

        if (rawFrame.Frame is RawMPEG4IFrame)
        {
            var iFrame = (RawMPEG4IFrame)rawFrame.Frame;
            frame = new PrimaryFrameDecoder(referencedBytes)
            {
                ReferenceBytes = iFrame.SpecInitData
            };
        }
        else
        {
            frame = new SecondaryFrameDecoder(referencedBytes);
        }

        return frame;
    }

    private static DecodableFrame CompileH264Frame(RawFrameWrapper rawFrame)
    {
        DecodableFrame frame;
        IReferencedBytes referencedBytes = rawFrame.UndecodedRefData;

        // H.264 branches on the wrapper's IsIFrame and IsPFrame flags rather than on the frame
        // type, and the cast expects IsIFrame to mean the frame is a RawH264IFrame.
        if (rawFrame.IsIFrame)
        {
            var iFrame = (RawH264IFrame)rawFrame.Frame;
            frame = new IntraFrameDecoder(referencedBytes)
            {
                ReferenceBytes = iFrame.SpecInitData
            };
        }
        else if (rawFrame.IsPFrame)
            frame = new InterFrameDecoder(referencedBytes);
        else
            frame = new BFrameDecoder(referencedBytes);

        return frame;
    }

    private static DecodableFrame CompileHevcFrame(RawFrameWrapper rawFrame)
    {
        DecodableFrame frame;
        var referencedBytes = rawFrame.UndecodedRefData;

        if (rawFrame.Frame is RawHevcIFrame)
        {
            var iFrame = (RawHevcIFrame)rawFrame.Frame;
            frame = new IntraFrameFullDecoder(referencedBytes)
            {
                ReferenceBytes = iFrame.SpecInitData
            };
        }
        else
            if (rawFrame.Frame is RawHevcPFrame)
            frame = new InterFrameFullDecoder(referencedBytes);
        else
            frame = new FullBFrameDecoder(referencedBytes);

        return frame;
    }
}
