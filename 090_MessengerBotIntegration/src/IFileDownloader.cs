/*
 * Declares an internal asynchronous service returning a byte array for given AuthInfo, Guid and
 * DateTime.
 */
using System;
using System.Threading.Tasks;
using Gardalor;

internal interface IFileDownloader : Gardalor.IService
{
    Task<byte[]> DownloadBytes(AuthInfo authInfo, Guid fileServerId, DateTime partUtc);
}
