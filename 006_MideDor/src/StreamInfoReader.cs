/*
 * Reads which video streams a camera has enabled from its LAPI encoder settings. GetStreamsInfo
 * fetches the JSON, and ParseStreamsInfo turns each enabled encoder entry into a StreamInfo
 * holding its stream ID and codec. GetStreamIds reduces that list to ID strings. It falls back to
 * a fixed set when the request or parsing fails or no stream is enabled.
 */
using System.Collections.Generic;
using System.Linq;

using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

using Basic.Exceptions;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using HttpRequestSender = CgiWebClient;

/// <summary>
/// Stream ID paired with its codec; two instances are equal when both match.
/// </summary>
public class StreamInfo
{
    private readonly int _id;

    public int Id
    {
        get
        {
            return _id;
        }
    }

    public VideoStreamFormats VideoStreamFormat { get; }

    public StreamInfo(int id, VideoStreamFormats videoStreamFormat)
    {
        _id = id;
        VideoStreamFormat = videoStreamFormat;
    }

    public override bool Equals(object obj)
    {
        StreamInfo streamInfo = obj as StreamInfo;
        if (streamInfo == null)
        {
            return false;
        }

        return streamInfo.Id == Id && streamInfo.VideoStreamFormat == VideoStreamFormat;
    }
}

public static class StreamInfoReader
{
    private static readonly HttpRequestSender RequestSender = new HttpRequestSender();

    /// <summary>
    /// Only request and JSON read errors are caught and logged; other exceptions pass to the
    /// caller.
    /// </summary>
    public static List<string> GetStreamIds(ConnectionParameters connParameters)
    {
        try
        {
            IList<StreamInfo> streams = GetStreamsInfo(connParameters);

            if (streams.Count > 0)
            {
                return streams.Select(s => s.Id.ToString()).ToList();
            }
        }
        catch (CgiCommandExecutorException cgiExc)
        {
            Logger.LogError2(cgiExc, "Не удалось выполнить запрос на получение идентификаторов потоков с камеры.");
        }
        catch (JsonReaderException jsonRdrExc)
        {
            Logger.LogError2(jsonRdrExc, "Не удалось распарсить информацию о потоках.");
        }

        // Fallback when no stream is enabled or the lookup failed: IDs 0, 1 and 2.
        return new List<string> { "0", "1", "2" };
    }

    public static IList<StreamInfo> GetStreamsInfo(ConnectionParameters connParameters)
    {
        // Channel 0 is fixed in the path.
        const string relativeUrl = "/LAPI/V1.0/Channel/0/Media/VideoEncode";

        string response = HttpRequestHelper.ExecuteGetRequest(RequestSender, connParameters, relativeUrl);
        return ParseStreamsInfo(response);
    }

    internal static IList<StreamInfo> ParseStreamsInfo(string response)
    {
        List<StreamInfo> streams = new List<StreamInfo>();

        // Malformed text makes JObject.Parse throw JsonReaderException, which GetStreamIds
        // catches.
        JObject obj = JObject.Parse(response);

        // No VideoEncoderCfg under Response.Data gives an empty list.
        JArray encoderCfg = (JArray)obj.SelectToken("Response.Data.VideoEncoderCfg");
        if (encoderCfg == null) return streams;
        foreach (JToken token in encoderCfg)
        {
            int streamId = token.Value<int>("StreamID");

            var streamCfg = token.SelectToken("VideoStreamCfg");
            // An entry without VideoStreamCfg fails the whole parse with the same exception type
            // as malformed JSON.
            if (streamCfg == null) throw new JsonReaderException("VideoStreamCfg is missing.");
            int enableFormat = streamCfg.Value<int>("EncodeFmt");
            // IsEnable must be exactly 1; other entries are skipped.
            bool isEnable = streamCfg.Value<int>("IsEnable") == 1;

            if (isEnable)
            {
                VideoStreamFormats format = VideoStreamFormats.Undefined;
                // EncodeFmt 6, 13 and 3 map to H.264, H.265 and MPEG-4; any other code keeps
                // Undefined, but the stream is still listed.
                switch (enableFormat)
                {
                    case 6:
                        format = VideoStreamFormats.H264;
                        break;
                    case 13:
                        format = VideoStreamFormats.H265;
                        break;
                    case 3:
                        format = VideoStreamFormats.MPEG4;
                        break;
                }

                streams.Add(new StreamInfo(streamId, format));
            }
        }

        return streams;
    }
}
