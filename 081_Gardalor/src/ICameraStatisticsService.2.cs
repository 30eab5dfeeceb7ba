/*
 * Declares an asynchronous fetch of camera statistics for several channel identifiers, using the
 * supplied authentication info.
 */
using Gardalor;
using Gardalor.ClientServer.Dto;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

interface ICameraStatisticsService : IService
{
    Task<List<CameraStatisticsDto>> GetCameraStatisticsAsync(IEnumerable<Guid> idChannels, AuthInfo authInfo);
}
