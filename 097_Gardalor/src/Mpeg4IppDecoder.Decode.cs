using System;
using System.Runtime.InteropServices;
using Gardalor;
using QuabeTec.Decoders.Video.Common;

/// <summary>
/// The decoding of the IPP MPEG-4 decoder (its file holds only the set-up and release): the packet goes to the native
/// decoder the stream's header set up, and the picture it puts out is copied into the frame's output at the stream's
/// size; the scaling paths decode the same way.
/// </summary>
internal partial class Mpeg4IppDecoder
{
    public override DecodeStatus Decode(VideoPacket packet, VideoFormatInfo formatInfo, ref FrameTransferData frameData)
    {
        return DecodeFrame(packet, formatInfo, ref frameData);
    }

    public override DecodeStatus DecodeAndFlush(VideoPacket packet, VideoFormatInfo formatInfo, ref FrameTransferData frameData)
    {
        return DecodeFrame(packet, formatInfo, ref frameData);
    }

    public override DecodeStatus DecodeUsingSwScale(VideoPacket packet, VideoFormatInfo formatInfo, ref FrameTransferData frameData)
    {
        return DecodeFrame(packet, formatInfo, ref frameData);
    }

    public override DecodeStatus DecodeUsingIppScale(VideoPacket packet, VideoFormatInfo formatInfo, ref FrameTransferData frameData)
    {
        return DecodeFrame(packet, formatInfo, ref frameData);
    }

    public override unsafe DecodeStatus DecodeFrame(VideoPacket packet, VideoFormatInfo formatInfo, ref FrameTransferData frameData)
    {
        lock (_syncRoot)
        {
            if (!_isInitialized)
                return DecodeStatus.Fail;
            var dec = _decoder;
            var info = _info;
            var obuff = _outputBuffer;
            var obuffSize = _outputBufferSize;
            var ts = _timeStamp;
            byte* output;
            uint outputLength;
            var bytes = packet.Data;
            int result;
            fixed (byte* input = &bytes.Buffer[bytes.Offset])
                result = Mpeg4DecoderInterop.DecodeFrame(input, (uint)bytes.Length, &dec, &info, &obuff, &obuffSize, &ts, &output, &outputLength, 1, null, null, null, null);
            if (result != 0)
                return DecodeStatus.Fail;
            frameData.OutputData = new byte[outputLength];
            Marshal.Copy((IntPtr)output, frameData.OutputData, 0, (int)outputLength);
            frameData.OutputWidth = Stride;
            frameData.OutputHeight = FrameCount;
            frameData.OutputSize = new Int32Size(Stride, FrameCount);
            frameData.OutputPixelFormat = PixelFormat;
            // As the FFmpeg decoder fills it (NativeVideoDecoder.FillTransferData): the frame takes the picture, its size
            // and format from the input side, and RequiredType says which of the asked outputs came out.
            frameData.InputData = frameData.OutputData;
            frameData.InputSize = frameData.OutputSize;
            frameData.InputPixelFormat = PixelFormat;
            frameData.RequiredType = formatInfo.RequiredTypes & VideoRequiredTypes.FrameBGR;
            return DecodeStatus.Success;
        }
    }
}
