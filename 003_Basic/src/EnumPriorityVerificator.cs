/*
 * Verificator that allows every device, as its MatchingVerificator base does, and carries an enum
 * Priority. It sorts against other priority verificators through EnumPriorityComparer, which
 * orders them by the priority's integer value.
 */
using Gardalor.IpDevices.Discovery;
using Basic.Device.Discovery.Comparers.EnumPriority;
using System;
using System.Collections.Generic;

// верификатор, пропускающий любое устройство, с заданным приоритетом
public class EnumPriorityVerificator
    : MatchingVerificator, IPriorityVerificator
{
    private readonly Enum _priority;

    protected override IComparer<IDeviceVerificator> SortComparer => _comparer;

    public Enum Priority => _priority;

    private readonly IComparer<IDeviceVerificator> _comparer = new EnumPriorityComparer();

    public EnumPriorityVerificator(
        Enum priority)
    {
        _priority = priority;
    }
}
