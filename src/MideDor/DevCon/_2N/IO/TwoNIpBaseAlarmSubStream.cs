using System.Threading;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon._2N.IO
{
    /// <summary>
    /// The 2N devices' event stream (IpDevicePlugin2's IP Solo and, through AccessUnitAlarmSubStream, the Access Unit):
    /// subscribes to the device's log (/api/log, AccessUnitEventMonitor, the built 2N log client) when the stream opens, pulls
    /// the events every PullIntervalMs and unsubscribes when it stops.
    /// </summary>
    public class TwoNIpBaseAlarmSubStream : CameraStreamBase
    {
        // Nothing fixes the pull interval: once a second.
        private const int PullIntervalMs = 1000;

        private AccessUnitEventMonitor _monitor;

        public TwoNIpBaseAlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override bool OpenStream(CancellationToken token)
        {
            _monitor = new AccessUnitEventMonitor(conParams, new CgiWebClient(), PullIntervalMs);
            _monitor.Subscribe();
            return true;
        }

        protected override void PlaybackLoop(CancellationToken token)
        {
            while (!token.WaitHandle.WaitOne(PullIntervalMs))
                _monitor.PullEvents();
        }

        protected override void ClearSources()
        {
            if (_monitor != null)
                _monitor.Unsubscribe();
        }
    }
}
