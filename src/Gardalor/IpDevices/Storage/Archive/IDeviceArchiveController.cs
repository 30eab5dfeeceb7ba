using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.IpDevices.Storage.Archive
{
    /// <summary>
    /// Gives the fragments a device's own archive holds between two times.
    /// </summary>
    public delegate void AsyncGetFragmentsResult(DateTime startTime, DateTime endTime, List<ArchiveFragment> fragments);

    /// <summary>
    /// A device's own archive: its fragments, asked for without waiting, and where its playback starts.
    /// </summary>
    public interface IDeviceArchiveController
    {
        CancellationTokenSource GetFragmentsAsync(DateTime startTime, DateTime endTime, AsyncGetFragmentsResult resultCallback);

        void SetPlayParameters(DateTime startTime, DvrSearchMode dvrSearchMode, bool? forward, double speed);

        ArchiveSubStreamParameters GetPlayParameters();
    }
}
