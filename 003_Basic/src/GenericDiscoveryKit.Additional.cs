/*
 * Discovery kits that are ready-made at construction. Each registers one finder and one
 * verificator through AddTools and stores optional credentials for authentication.
 * SingleFinderDiscoveryKit takes any finder, while RegexDiscoveryKit always pairs a UpnpFinder
 * with a RegexVerificator built from the given patterns and flags.
 */
using System.Net;
using Gardalor.IpDevices.Discovery;
using Basic.Device.Discovery.Verificators.RegularExpression;

public class SingleFinderDiscoveryKit : DiscoveryKit
{
    public SingleFinderDiscoveryKit(
    IDeviceFinder finder, // метод обнаружения (finder)
    IDeviceVerificator verificator, // метод верификации (verificator)
    NetworkCredential authInfo = null // не забываем про аутентификацию
    )
    {
        AddTools(finder, verificator);
        AuthInformation = authInfo;
    }

    public SingleFinderDiscoveryKit(
    IDeviceFinder finder,
    NetworkCredential authInfo = null
    )
    {
        // Without an explicit verificator, the kit uses MatchingVerificator, which allows every
        // device the finder reports.
        AddTools(finder, new MatchingVerificator());
        AuthInformation = authInfo;
    }
}

public class RegexDiscoveryKit : DiscoveryKit
{
    public RegexDiscoveryKit(
    System.Text.RegularExpressions.Regex brandRegex = null,
    System.Text.RegularExpressions.Regex modelRegex = null,
    NetworkCredential authInfo = null,
    RegexVerificationFlags flags = RegexVerificationFlags.None
    )
    {
        AddTools(
            new UpnpFinder(), // обнаружение в UPnP
            new RegexVerificator(brandRegex, modelRegex, flags));  // для регулярок задействуем специальную верификацию
        AuthInformation = authInfo;
    }
}
