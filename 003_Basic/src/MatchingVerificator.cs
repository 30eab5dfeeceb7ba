/*
 * Verificator that allows every device without inspecting it. Because its SortComparer is null,
 * CompareTo treats it as equal to any other verificator.
 */
using Gardalor.IpDevices.Discovery;
using System.Collections.Generic;

public class MatchingVerificator : VerificatorBase
{
    protected override IComparer<IDeviceVerificator> SortComparer => null;

    public override VerificationType IdentifyDevice(DeviceInformation deviceInformation)
    {
        // всегда уверены, что Finder отдает хорошее устройство
        return VerificationType.Allowed;
    }
}
