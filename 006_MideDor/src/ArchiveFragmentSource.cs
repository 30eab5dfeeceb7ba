/*
 * Returns archive fragments for a time range by handing the request to an ArchiveWatcher client,
 * which is referred to here as OnvifDeviceInfoClient. The client is not built in the constructor:
 * it is created and initialized on the first fragment request and reused for every later call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Storage;
using Basic.Device.Storage.Archive;
using Basic.Utils;
using OnvifDeviceInfoClient = ArchiveWatcher;

public class OnvifArchiveFragmentSource : ArchiveProviderBase
{
    #region Member Variables
    private readonly Lazy<OnvifDeviceInfoClient> _lazyDeviceInfoClient;
    private readonly SubStreamParameters[] _subStreamParameters;
    #endregion Member Variables

    #region Construction
    public OnvifArchiveFragmentSource(ConnectionParameters conParams, SubStreamParameters[] subStreamParameters)
        : base(conParams)
    {
        // ExecutionAndPublication lets only one thread run the creator, even when first calls
        // race; an exception thrown by the creator is cached and rethrown on later Value reads.
        _lazyDeviceInfoClient =
            new Lazy<OnvifDeviceInfoClient>(OnvifDeviceInfoClientCreator, LazyThreadSafetyMode.ExecutionAndPublication);
        _subStreamParameters = subStreamParameters;
    }
    #endregion Construction

    #region Member Functions

    public override List<ArchiveFragment> GetArchiveFragments(DateTime from, DateTime to)
    {
        OnvifDeviceInfoClient deviceInfoClient = _lazyDeviceInfoClient.Value;
        var first = deviceInfoClient.GetArchiveFragments(from, to);
        // Copies the client's result into a new list, so the caller never holds the client's own
        // collection.
        var second = first.ToArray<ArchiveFragment>();
        return new List<ArchiveFragment>(second);
    }

    private OnvifDeviceInfoClient OnvifDeviceInfoClientCreator()
    {
        var deviceInfoClient = new OnvifDeviceInfoClient(ConParams, _subStreamParameters);
        deviceInfoClient.InitializeClients();
        return deviceInfoClient;
    }

    #endregion Member Functions
}
