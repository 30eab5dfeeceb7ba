using System;
using Gardalor.IpDevices.Discovery;

namespace Basic.Device.Discovery.Comparers.EnumPriority
{
    /// <summary>A verificator ordered by a priority (compared by its integer value).</summary>
    public interface IPriorityVerificator : IDeviceVerificator
    {
        Enum Priority { get; }
    }
}
