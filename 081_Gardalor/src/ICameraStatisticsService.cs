/*
 * Declares an asynchronous service that returns a list of statistics for the given camera ids,
 * given the caller's authentication info.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer.Dto;

internal interface ICameraStatisticsService : IService
{
    Task<List<CameraStatisticsDto>> GetCameraStatisticsAsync(IEnumerable<Guid> cameraIds, AuthInfo authInfo);
}
