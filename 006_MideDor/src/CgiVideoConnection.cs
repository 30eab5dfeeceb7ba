/*
 * Builds the CGI request path for one camera channel and splits received video chunks into frames
 * for the video source. MJPEG requests and chunks go to the base stream class unchanged. For the
 * other format, each octet-stream chunk starts with a fixed 288-byte prefix. After the prefix it
 * holds back-to-back records, each a 44-byte header followed by its payload.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Basic.Data;
using Gardalor.RealTimeFrameProviding;

internal class CgiVideoConnection : MjpegStream6
{
    public CgiVideoConnection(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) { }

    protected override string GetMediaPath()
    {
        // The channel becomes a one-bit mask: channel 3 gives 2^2 = 4, and channel 1 gives 1.
        var ch = (int)Math.Pow(2, ConParams.ChannelNum - 1);

        if (SubParams.StreamFormat == VideoStreamFormats.Mjpeg)
            return $"/cgi-bin/net_jpeg.cgi?ch={ch}&push=1";

        // hq is 1 for the main stream and 0 for every other stream type.
        var stream = SubParams.StreamType == Gardalor.StreamTypes.Main ? 1 : 0;

        var requestString =
            "/cgi-bin/net_video.cgi?"
            + $"hq={stream}"
            + $"&iframe={ch}"
            + $"&pframe={ch}"
            + "&audio=0";

        return requestString;
    }

    protected override void ProcessChunk(ByteDataChunk receivedData, string contentTypeCode, Dictionary<string, string> headers)
    {
        if (SubParams.StreamFormat == VideoStreamFormats.Mjpeg)
        {
            base.ProcessChunk(receivedData, contentTypeCode, headers);
            return;
        }

        // Non-MJPEG chunks whose content type lacks octet-stream are dropped.
        if (!contentTypeCode.Contains("octet-stream")) return;

        HandleConnectionReceiveData(receivedData);
    }

    private void HandleConnectionReceiveData(ByteDataChunk receivedData)
    {
        // Chunks shorter than the prefix are dropped whole; otherwise the chunk's offset and
        // length are advanced in place as records are consumed.
        if (receivedData.Length < 288)
        {
            return;
        }

        receivedData.BeginOffset += 288;
        receivedData.Length -= 288;

        while (receivedData.Length > 0)
        {
            if (receivedData.Length < 44)
            {
                Logger.Log(
                    $@"Parsed incomplete frame header - {receivedData.Length}");
                return;
            }

            // The payload length is a big-endian 32-bit value in the header's last four bytes;
            // with 1044 bytes left and a length of 1000, one frame is submitted and the loop ends
            // at 0.
            var length = BigEndianReader.Instance().ReadInt32(
                receivedData.Buffer, receivedData.BeginOffset + 40);

            // A non-positive length, or a payload that would run past the chunk, stops parsing the
            // rest of the chunk.
            if (length <= 0 || length > receivedData.Length - 44)
            {
                Logger.Log(
                    $@"Parsed incorrect frame length - {length}");
                return;
            }

            receivedData.BeginOffset += 44;
            receivedData.Length -= 44;

            videoSource.Submit(
                receivedData.Buffer, receivedData.BeginOffset, length, true, videoCodec);

            receivedData.BeginOffset += length;
            receivedData.Length -= length;
        }
    }
}
