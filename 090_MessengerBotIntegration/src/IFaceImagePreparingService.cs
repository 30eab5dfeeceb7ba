/*
 * Declares a service returning image bytes for a channel at a given time, authorized by the
 * caller.
 */
using System;
using System.Threading.Tasks;
using Gardalor;

internal interface IFaceImagePreparingService : IService
{
    Task<byte[]> GetPhotoAsync(
        AuthInfo authInfo,
        Guid channelId,
        DateTime bestShotTime);
}
