/*
 * Declares a disposable service registered in SingletonSelfRegReady mode that loads
 * asynchronously, starts channel queries that report through a control callback, filters channel
 * identifier lists, and returns per-channel data items.
 */
using Gardalor;
using Gardalor.ClientServer.RawProcessors;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

[ServiceRegMode(ServiceRegModeAttribute.Mode.SingletonSelfRegReady)]
internal interface IDataQueryService : IService, IDisposable
{
    Task<IDataQueryResult> LoadAsync(CancellationToken cancellationToken);

    bool TryQueryChannels(DataQueryChannelParams parameters, AuthInfo authInfo, IControlCallback callback);

    List<Guid> FilterChannelIds(List<Guid> channelIds);

    IEnumerable<IChannelDataItem> GetChannelData(Guid channelId);
}
