using System;

namespace RayPlugin
{
    /// <summary>
    /// The source of the Ray database's new plate records that the processor subscribes to (MonitorRegistry's
    /// Connection); disposing it stops its polling.
    /// </summary>
    internal interface IRayEventSource : IDisposable
    {
        event EventHandler<NewRecordsEventArgs> PlatesProcessed;
    }
}
