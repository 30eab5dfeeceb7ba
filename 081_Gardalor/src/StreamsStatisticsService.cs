/*
 * Fetches stream statistics for a set of cameras by calling the local video server over HTTP
 * instead of reading them in process. The endpoint is built for the loopback address and
 * "streamsstatistics" is appended. The camera ids go out as a UTF-8 JSON
 * MultiServerStreamsStatisticsRequest, and the caller's auth info is attached to the request. The
 * JSON reply is parsed into CamerasStreamsStatisticsResponse.
 */
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Dto;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

internal class StreamsStatisticsService : IService, ICameraStatisticsService
{
    private const string _streamsStatisticsMethod = "streamsstatistics";
    private readonly VideoServerProvider _videoServerProvider;

    public StreamsStatisticsService(VideoServerProvider videoServerProvider) => _videoServerProvider = videoServerProvider;

    async public Task<List<CameraStatisticsDto>> GetCameraStatisticsAsync(IEnumerable<Guid> cameraIds, AuthInfo authInfo)
    {
        string loopbackIp = IPAddress.Loopback.ToString(); //определяет адрес петлевого интерфейса

        string endpoint = _videoServerProvider.GetProviderUriFactory().CreateToServer(loopbackIp);
        string url = $"{endpoint}/{_streamsStatisticsMethod}";

        var bodyContent = new StringContent(JsonHelper.WrapIntoJson(new MultiServerStreamsStatisticsRequest(cameraIds)),
            System.Text.Encoding.UTF8,
            "application/json");
        var apiClient = new ForwardHeaders();
        HttpClientHelper.SetAuthInfo(apiClient, authInfo);
        var apiRequestResult = await apiClient.CreateWithoutResultExtraction(url, bodyContent);

        var result = await apiRequestResult.Content.ReadAsStringAsync();

        // When the reply cannot be parsed, the null-conditional makes the method return null
        // rather than an empty list.
        return JsonHelper.TryWrapFromStringValuedJson<CamerasStreamsStatisticsResponse>(result)?.CamerasStatistics;
    }
}
