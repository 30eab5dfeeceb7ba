using System.Threading;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.MonitoringServer
{
    partial class InfoChannelTester
    {
        /// <summary>
        /// The events thread: takes the channel's events as they come (the queue TestStart attaches) and keeps the
        /// time of the last motion the channel's server detected. It runs until TestStop aborts it.
        /// </summary>
        private void newEventCame()
        {
            while (true)
            {
                var coreEvent = eventQueue.Dequeue(1000);
                if (coreEvent == null)
                    continue;
                if (coreEvent.RawEvent is MotionDetectionEvent)
                {
                    lock (lockObj)
                    {
                        LastMDTime = coreEvent.RawEvent.EventTime;
                        LastMDTimeNull = false;
                    }
                }
            }
        }
    }
}
