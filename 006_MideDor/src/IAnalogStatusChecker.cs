using System;

/// <summary>
/// A recorder's analog-camera video-signal checker, shared per recorder address (SharedObject): StatusChanged tells a
/// channel's signal state (used by AnalogCameraVideoLostCheckerFromPsiaLog.2.cs and AnalogRtspStream.cs).
/// </summary>
internal interface IAnalogStatusChecker : IDisposable
{
    event EventHandler<ChannelConnectionEventArgs> StatusChanged;
}
