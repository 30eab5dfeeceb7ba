using Gardalor.IpDevices.Discovery;

using Basic.Device.Discovery.Verificators.RegularExpression;

using System.Net;

/// <summary>Набор средств обнаружения ONVIF-устройств.</summary>
public class OnvifDiscoveryKit : DiscoveryKit
{
    /// <summary>Создать полный набор по умолчанию</summary>
    /// <param name="userNameRegex">Необязательное регулярное выражение для определения имени пользователя.</param>
    /// <param name="passwordRegex">Необязательное регулярное выражение для определения пароля.</param>
    public OnvifDiscoveryKit(System.Text.RegularExpressions.Regex userNameRegex = null, System.Text.RegularExpressions.Regex passwordRegex = null, 
        NetworkCredential authInformation = null,
        RegexVerificationFlags regexVerificationFlags = RegexVerificationFlags.None)
    {
        // Three finder/verificator pairs feed one kit; the regexes and flags are shared so every
        // verificator applies the same credential matching.
        AddTools(new UpnpFinder(), new OnvifDeviceVerificator(userNameRegex, passwordRegex, regexVerificationFlags));
        AddTools(new OnvifDeviceFinder(), new OnvifDeviceVerificator(userNameRegex, passwordRegex, regexVerificationFlags));
        AddTools(new BonjourFinder(), new OnvifDeviceVerificator(userNameRegex, passwordRegex, regexVerificationFlags));

        // Optional credentials; null leaves the kit without default authentication information.
        this.AuthInformation = authInformation;
    }
}
