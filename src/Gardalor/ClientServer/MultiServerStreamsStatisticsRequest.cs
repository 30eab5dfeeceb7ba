/*
 * Defines the JSON request and response bodies that StreamsStatisticsService exchanges with the
 * video server's "streamsstatistics" endpoint.
 */
using Gardalor.ClientServer.Dto;
using System;
using System.Collections.Generic;

namespace Gardalor.ClientServer;

[Serializable]
[GardalorSerializable]
public class MultiServerStreamsStatisticsRequest
{
    public MultiServerStreamsStatisticsRequest(IEnumerable<Guid> camerasIds) => CamerasIds = camerasIds;

    public IEnumerable<Guid> CamerasIds { get; set; }
}

[Serializable]
[GardalorSerializable]
public class CamerasStreamsStatisticsResponse
{
    public CamerasStreamsStatisticsResponse(List<CameraStatisticsDto> camerasStatistics) => CamerasStatistics = camerasStatistics;

    /// <summary>
    /// The list has a getter only, so it can be set only through the constructor.
    /// </summary>
    public List<CameraStatisticsDto> CamerasStatistics { get; }
}
