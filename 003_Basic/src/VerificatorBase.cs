/*
 * Base for verificators: subclasses supply IdentifyDevice and a SortComparer. CompareTo hands off
 * to that comparer and returns 0 when it is null or when a verificator is compared with itself.
 */
using Gardalor.IpDevices.Discovery;
using System;
using System.Collections.Generic;

public abstract class VerificatorBase : IComparable<IDeviceVerificator>, IDeviceVerificator
{
    protected abstract IComparer<IDeviceVerificator> SortComparer { get; }

    public int CompareTo(IDeviceVerificator other)
    {
        if (SortComparer == null || this == other)
            return default(int);
        return SortComparer.Compare(this, other);
    }

    public abstract VerificationType IdentifyDevice(DeviceInformation deviceInformation);
}
