/// <summary>The type of NetworkDeviceBase's lock object: a plain monitor object.</summary>
public sealed class NetworkDeviceSyncLock
{
}
