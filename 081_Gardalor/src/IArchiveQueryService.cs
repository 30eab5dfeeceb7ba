/*
 * Declares a service marked for singleton registration that queries archived stream data. It
 * reports how many streams are being queried, loads statistics asynchronously with cancellation,
 * starts data queries whose results go to a callback, filters camera ids, and lists a server's
 * archive records.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer.RawProcessors;

[ServiceRegMode(ServiceRegModeAttribute.Mode.Singleton)]
internal interface IArchiveQueryService : IService, IDisposable
{
  /// <summary>The streams queried now.</summary>
  int ChannelCount { get; }

  Task<Gardalor.ClientServer.RawProcessors.MediaFrame> LoadStatisticsAsync(CancellationToken cancellationToken);

  bool TryQueryData(DataQueryChannelParams queryParams, AuthInfo authInfo, DataQueryCallback callback);

  List<Guid> FilterCameraIds(List<Guid> cameraIds);

  IEnumerable<ChannelIdentity> GetServerArchiveRecords(Guid serverId);
}
