/*
 * Reads the device's video encoder settings with an HTTP GET and turns each configured stream into
 * an id and a video format. GetStreamIds wraps GetStreamsInfo, which fetches the JSON and hands it
 * to ParseStreamsInfo. Request failures and JSON-reader failures are logged in GetStreamIds and
 * replaced by a default list of three ids. CameraVideoStreamInfo is the value pair that the parser
 * produces.
 */
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json.Linq;

public static class StreamInfoProvider
{
    public static List<string> GetStreamIds(ConnectionParameters connParameters)
    {
        try
        {
            IList<CameraVideoStreamInfo> streams = GetStreamsInfo(connParameters);
            // An empty result, such as a response without VideoEncoderCfg, also falls through to
            // the default ids.
            if (streams.Count > 0)
            {
                return streams.Select(s => s.Id.ToString()).ToList();
            }
        }
        catch (Basic.Exceptions.CgiCommandExecutorException ex)
        {
            Logger.WriteExceptionInfo(ex, "Не удалось выполнить запрос на получение идентификаторов потоков с камеры.");
        }
        catch (Newtonsoft.Json.JsonReaderException ex)
        {
            Logger.WriteExceptionInfo(ex, "Не удалось распарсить информацию о потоках.");
        }

        // В случае если не удалось получить информацию, считаем что у нас 3 потока
        return new List<string> {"0","1","2"};
    }

    /// <summary>
    /// One reader instance is shared by every call of GetStreamsInfo.
    /// </summary>
    private static readonly HttpResponseReader HttpCgiClient = new HttpResponseReader();

    /// <summary>
    /// Метод возвращает для каждого стрима его Id и потоковый формат данных.
    /// </summary>
    /// <param name="connParameters"></param>
    public static IList<CameraVideoStreamInfo> GetStreamsInfo(ConnectionParameters connParameters)
    {
        // Only channel 0's encoder settings are requested, whatever channel the parameters name.
        string content = CgiRequestExecutor.ExecuteGetRequest(HttpCgiClient, connParameters, "/LAPI/V1.0/Channel/0/Media/VideoEncode");
            
        return ParseStreamsInfo(content);
    }

    internal static IList<CameraVideoStreamInfo> ParseStreamsInfo(string content)
    {
        var streamInfos = new List<CameraVideoStreamInfo>();
        JObject o = JObject.Parse(content);
        // Each VideoEncoderCfg entry yields one CameraVideoStreamInfo, in array order.
        var videoEncoderCfgs = (JArray)o.SelectToken("Response.Data.VideoEncoderCfg");
        if (videoEncoderCfgs == null) return streamInfos;
        foreach (var infoToken in videoEncoderCfgs)
        {
            int id = infoToken.Value<int>("StreamID");

            JToken videoStreamCfg = infoToken.SelectToken("VideoStreamCfg");
            // Throwing JsonReaderException here lets GetStreamIds catch it and return the default
            // ids rather than a partial list.
            if (videoStreamCfg == null) throw new Newtonsoft.Json.JsonReaderException("VideoStreamCfg is missing.");
            int encodeFmt = videoStreamCfg.Value<int>("EncodeFmt");
            // An EncodeFmt other than the three codes checked below leaves the format Undefined,
            // so a value of 5 stays Undefined.
            var videoFormat = VideoStreamFormats.Undefined;

            // H264 = 6
            if (encodeFmt == 6)
            {
                videoFormat = VideoStreamFormats.H264;
            }

            // H265 = 13
            if (encodeFmt == 13)
            {
                videoFormat = VideoStreamFormats.H265;
            }

            // MJPEG = 3
            if (encodeFmt == 3)
            {
                videoFormat = VideoStreamFormats.MJPEG;
            }
            var info = new CameraVideoStreamInfo(id, videoFormat);
            streamInfos.Add(info);
        }

        return streamInfos;
    }
}

public class CameraVideoStreamInfo
{
    public CameraVideoStreamInfo(int id, VideoStreamFormats videoStreamFormat)
    {
        Id = id;
        VideoStreamFormat = videoStreamFormat;
    }

    public int Id { get; private set; }
    public VideoStreamFormats VideoStreamFormat { get; private set; }


    /// <summary>
    /// Проверка двух потоков на их равентство
    /// </summary>
    public override bool Equals(object obj)
    { 
        // Equality requires the same type, the same id and the same format. Null or another type
        // compares unequal.
        var tested = obj as CameraVideoStreamInfo;
        if (tested == null) return false;

        return tested.Id == this.Id 
            && tested.VideoStreamFormat == this.VideoStreamFormat;
    }
}
