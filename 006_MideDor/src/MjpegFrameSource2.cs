/*
 * Passes MJPEG frames to the video source. Only payloads ending in FF D9 are kept; for those, the
 * APP0 marker is located and the assembler's start marker is written just before it, in place, and
 * the frame is submitted from that point.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.MicroDigital.Video;

/// <summary>
/// Чтение видео в формате MJPEG
/// </summary>
public class MjpegFrameSource2 : MicroDigitalSourceBase
{
    private readonly byte[] _jPegApp0 = { 0xFF, 0xE0 };

    public MjpegFrameSource2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        videoType = JesType.MJPEG;
        frameHandler = JpegDataProccesingMjpeg;
    }

    private void JpegDataProccesingMjpeg(byte[] data, int offset, int length)
    {
        if (data[offset + length - 2] == 0xFF && data[offset + length - 1] == 0xD9)
        {
            var start = ByteSearch.IndexOf2(data, _jPegApp0, offset, data.Length);
            if (start != -1)
            {
                // The length runs from the written start marker to the payload end, and the copy
                // overwrites the bytes just before APP0.
                var len = offset + length - start + MjpegFrameAssembler.StartMarker.Length;
                var start1 = start - MjpegFrameAssembler.StartMarker.Length;
                Buffer.BlockCopy(MjpegFrameAssembler.StartMarker, 0, data, start1, MjpegFrameAssembler.StartMarker.Length);

                videoSource.Submit(data, start1, len, true, videoCodec);
            }
        }
    }
}
