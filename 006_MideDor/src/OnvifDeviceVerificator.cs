/*
 * Verificator built with no user name or password regex and no flags, which reports Systematic
 * verification for every device it is given.
 */
using Gardalor.IpDevices.Discovery;

using Basic.Device.Discovery.Verificators.RegularExpression;

/// <summary>
/// Определяет, что камера является совместимой ONVIF-камерой.
/// </summary>
public class OnvifDeviceVerificator : OnvifDeviceVerificator2
{
    public OnvifDeviceVerificator() : base(null, null, RegexVerificationFlags.None) { }

    public override VerificationType GetVerificationType(DeviceInformation deviceProperties)
    {
        return VerificationType.Systematic;
    }
}
