/*
 * Pulls host, port, media path and '%'-separated trailing options out of loosely formatted camera
 * addresses, and builds or trims URLs. GetAddressPart is the core: two regexes split an address
 * into ip, port, path and keys groups, and most public helpers call it after StripScheme. The
 * stream-specific getters first discard one '%' segment per unit of the StreamTypes value through
 * SkipKeyOptions, so several streams can be packed into one address string. Parsing helpers log
 * failures and fall back to null, an empty string or a caller-supplied default instead of
 * throwing.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;
using Basic;
using Basic.Device.CameraService;
using Basic.Utils.Network;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Работа с URL
/// </summary>
public static class AddressParser
{
    [Obsolete("Говнокод, удалить")]
    public static string ExtractIpAddress(string address)
    {
        try
        {
            if (string.IsNullOrEmpty(address))
            {
                return null;
            }

            address = address.Trim();

            MatchCollection cm = Regex.Matches(address, @"(\d{1,3}\.){3}\d{1,3}");

            if (cm.Count <= 0)
                return null;

            return cm[0].ToString();
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, @"ufduidoidfuhgofd");
            return null;
        }
    }

    [Obsolete("Говнокод, удалить")]
    public static string ExtractPort(string address)
    {
        try
        {
            if (string.IsNullOrEmpty(address))
            {
                return null;
            }

            address = address.Trim();

            // Finds a port only when it follows a dotted-quad address directly, so a host name
            // followed by a port yields null.
            MatchCollection cm = Regex.Matches(address, @"(\d{1,3}\.){3}\d{1,3}:(?<port>\d+)");

            if (cm.Count == 0)
                return null;

            return cm[0].Groups["port"].ToString();
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, @"ufduidoidfuhgofd");
            return null;
        }
    }

    public static string GetMediaPath(string address, string defaultPath)
    {
        return GetAddressPart(StripScheme(address), AddressPart.MediaPath, defaultPath);
    }

    public static string GetAddressPart(string address, AddressPart partToGet, string defaultResult)
    {
        var matchWithoutSchemeAndPath = new Regex(@"(?<ip>(.+(?=:|])[]])|[^:]*,|([^:/%]+)):?(?<port>[:\d+]+)?(?<path>/[^%]*)?%?(?<keys>.+)?");

        // Differs from the first pattern only in requiring a path of at least one character after
        // the slash.
        var matchWithPath = new Regex(@"(?<ip>(.+(?=:|])[]])|[^:]*,|([^:/%]+)):?(?<port>[:\d+]+)?(?<path>/[^%]+)%?(?<keys>.+)?");

        Match url = matchWithoutSchemeAndPath.Match(address);

        Match urlIncludePath = matchWithPath.Match(address);

        string result = null;

        switch (partToGet)
        {
            case AddressPart.IpAddress:
                result = url.Groups["ip"].Value;

                // For ip and port, a value that contains a slash is also replaced by the second
                // pattern's value.
                if (string.IsNullOrEmpty(result) || result.Contains(@"/"))
                result = urlIncludePath.Groups["ip"].Value;
                break;
            case AddressPart.Port:
                result = url.Groups["port"].Value;

                if (string.IsNullOrEmpty(result) || result.Contains(@"/"))
                    result = urlIncludePath.Groups["port"].Value;
                break;
            case AddressPart.MediaPath:
                result = url.Groups["path"].Value;

                if (string.IsNullOrEmpty(result))
                    result = urlIncludePath.Groups["path"].Value;
                break;
            case AddressPart.KeyOption:
                result = url.Groups["keys"].Value;

                if (string.IsNullOrEmpty(result))
                    result = urlIncludePath.Groups["keys"].Value;
                break;
        }

        // An empty group, a pattern that does not match, or a partToGet outside the four cases all
        // end here with the default.
        if (string.IsNullOrEmpty(result))
        {
            return defaultResult;
        }

        return result;
    }

    public static string GetMediaPathForStream(string address, string mediaPath, StreamTypes streamType)
    {
        // The numeric value of streamType is the number of leading '%' segments to skip, so value
        // 0 reads the first segment.
        int offset = (int)streamType;

        return GetMediaPathForStream(address, mediaPath, offset);
    }

    public static string GetIpAddressForStream(string address, string mediaPath, StreamTypes streamType)
    {
        int offset = (int)streamType;

        return GetIpAddressForStream(address, mediaPath, offset);
    }

    public static string StripScheme(string url)
    {
        // Searches ordinally for the first :// and returns the text after it; a string without a
        // scheme comes back unchanged.
        int index = url.IndexOf("://", StringComparison.Ordinal);

        if (index == -1)
        {
            return url;
        }

        return url.Substring("://".Length + index);
    }

    public static string GetPortForStream(string address, string defaultPort, StreamTypes streamType)
    {
        int offset = (int)streamType;

        return GetPortForStream(address, defaultPort, offset);
    }

    [Obsolete(@"Используй GetIpAddress у ConnectionParameters")]
    public static string GetIpAddress(string param)
    {
        try
        {
            // Because the whole input serves as the default, the empty check fires only when param
            // itself is empty. That exception, a null param and any parse failure are logged and
            // turned into string.Empty. The scheme is not stripped here.
            string ipaddress = GetAddressPart(param, AddressPart.IpAddress, param);

            if (string.IsNullOrEmpty(ipaddress))
            {
                throw new SubStreamException("Не удалось распарсить IP-адрес из адресной строки {1C09D6E0-8FE1-49A7-8600-14E7FB520374}");
            }

            return ipaddress;
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, @"Не удалось распарсить IP-адрес из строки адреса. {3A5FD891-0500-4774-BE77-04E2C0265D01}");
            return string.Empty;
        }
    }

    [Obsolete(@"Используй GetNetworkPortFromAddress у ConnectionParameters")]
    public static int GetNetworkPort(string param, int defaultPort = 80)
    {
        try
        {
            // The default port is turned into invariant-culture text, so an address without a port
            // hands defaultPort's digits to the parser. Any exception, including one from a null
            // param, is logged, and defaultPort is returned.
            string stringPort = GetAddressPart(param, AddressPart.Port, defaultPort.ToString(System.Globalization.CultureInfo.InvariantCulture));

            var intPort = StringMatcher.ParseToPortOrDefault(stringPort, defaultPort);

            return intPort;
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, @"Не удалось распарсить Порт из строки адреса. {D7DC3CD7-B140-43CC-8A04-698031DA3222}");
            return defaultPort;
        }
    }

    /// <summary>
    /// Связывает относительный URL с базовым (относительный + базовый = абсолютный).
    /// </summary>
    /// <param name="baseUrl">Схема, сетевое расположение сервера и порт.</param>
    /// <param name="relativeUrl">Служебная часть адреса, начинается с символа косой черты /.</param>
    /// <returns>Абсолютный адрес.</returns>
    public static string CombineUrl(string baseUrl, string relativeUrl)
    {
        // Both checks go through IsAbsoluteUrl, so an unparsable string surfaces as the
        // UriFormatException from the Uri constructor rather than as ArgumentException.
        if (!IsAbsoluteUrl(baseUrl))
        {
            throw new ArgumentException("Base url must be absolute.", "baseUrl");
        }

        if (IsAbsoluteUrl(relativeUrl))
        {
            throw new ArgumentException("Relative url must be Relative", "relativeUrl");
        }

        baseUrl = baseUrl.TrimEnd('/');
        relativeUrl = relativeUrl.TrimStart('/');

        return string.Format(@"{0}/{1}", baseUrl, relativeUrl);
    }

    /// <summary>
    /// Определяет, является ли URL абсолютным
    /// </summary>
    public static bool IsAbsoluteUrl(string url)
    {
        var uri = new Uri(url, UriKind.RelativeOrAbsolute);

        return uri.IsAbsoluteUri;
    }

    /// <summary>
    /// Метод GetAddressFromRtspUrl() вырезает у rtsp адреса служебную информацию (логин и пароль)
    /// </summary>
    /// <returns> Строка адреса rtsp без служебной информации </returns>
    public static string GetAddressFromRtspUrl(this ConnectionParameters conParam)
    {
        if (!conParam.Address.StartsWith(@"rtsp://"))
            return conParam.Address;

        string result = conParam.Address.Substring((@"rtsp://").Length);

        int pos = result.IndexOf('@');

        result = result.Substring(pos + 1);

        LogFacade.LogManager.LogInfo(string.Format("Address parsed from rtsp connection string. Address = {0} ", result));

        return result;
    }

    private static string GetMediaPathForStream(string address, string mediaPath, int offset)
    {
        // The scheme is removed before the path is read, as in the ip and port getters.
        return GetAddressPart(StripScheme(SkipKeyOptions(address, offset)), AddressPart.MediaPath, mediaPath);
    }

    private static string GetIpAddressForStream(string address, string defaultAddress, int offset)
    {
        return GetAddressPart(StripScheme(SkipKeyOptions(address, offset)), AddressPart.IpAddress, defaultAddress);
    }

    private static string GetPortForStream(string address, string defaultPort, int offset)
    {
        return GetAddressPart(StripScheme(SkipKeyOptions(address, offset)), AddressPart.Port, defaultPort);
    }

    /// <summary>
    /// Each pass keeps only the text after the first '%', so a%b%c with count 1 gives b%c. Once the
    /// segments run out, the result is an empty string, and the later GetAddressPart call then
    /// returns the caller's default.
    /// </summary>
    private static string SkipKeyOptions(string address, int count)
    {
        string result = address;

        for (int i = 0; i < count; i++)
        {
            result = GetAddressPart(result, AddressPart.KeyOption, string.Empty);
        }

        return result;
    }
}
