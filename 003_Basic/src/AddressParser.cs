using System;
using System.Text.RegularExpressions;
using Basic.Device.CameraService;

/// <summary>
/// Класс с методами, помагающими в работе
/// </summary>
/// <remarks>Требует переназначения и определенного сбора</remarks>
public static partial class AddressParser
{
    /// <summary>
    /// Поиск IP-алреса устройства по строке.
    /// </summary>
    /// <param name="addr">Строка</param>
    /// <returns>Строка, содержащая IPv4-адрес</returns>
    [Obsolete("Говнокод, удалить")]
    public static string ExtractIpAddress(string addr)
    {
        try
        {
            if (String.IsNullOrEmpty(addr))
                return null;

            addr = addr.Trim();

            // Returns the first dotted group of four 1–3 digit numbers. It does not check that
            // each part is at most 255.
            var m = Regex.Matches(addr, @"(\d{1,3}\.){3}\d{1,3}");
            if (m.Count <= 0)
                return null;

            return m[0].ToString();
        }
        catch (Exception e)
        {
            Logger.WriteExceptionInfo(e, "ufduidoidfuhgofd");
            return null;
        }
    }

    /// <summary>
    /// Поиск Port в заданной строке.
    /// </summary>
    /// <param name="addr">Строка</param>
    /// <returns>Номер порта</returns>
    [Obsolete("Говнокод, удалить")]
    public static string ExtractPort(string addr)
    {
        try
        {
            if (String.IsNullOrEmpty(addr))
                return null;

            addr = addr.Trim();

            // A port is found only when it directly follows a dotted IPv4 address. Host names give
            // null.
            var m = Regex.Matches(addr, @"(\d{1,3}\.){3}\d{1,3}:(?<port>\d+)");
            if (m.Count == 0)
                return null;

            return m[0].Groups["port"].ToString();
        }
        catch (Exception e)
        {
            Logger.WriteExceptionInfo(e, "ufduidoidfuhgofd");
            return null;
        }
    }

    /// <summary>
    /// Both patterns split an address into ip, port, path and "%"-separated keys. The first pattern
    /// allows an empty path, the second requires one.
    /// </summary>
    public static string GetAddressPart(this string uriString, Basic.Utils.Network.AddressPart addressPart, string defaultVal)
    {
        //Для ссылок формата http://127.0.0.1:8080/autoconfig_path.xml
        var regexPathFirst = new Regex(@"(?<ip>(.+(?=:|])[]])|[^:]*,|([^:/%]+)):?(?<port>[:\d+]+)?(?<path>/[^%]*)?%?(?<keys>.+)?");

        //Для формата: http://127.0.0.1/video1:8080%username:password 
        var regexPathAfter = new Regex(@"(?<ip>(.+(?=:|])[]])|[^:]*,|([^:/%]+)):?(?<port>[:\d+]+)?(?<path>/[^%]+)%?(?<keys>.+)?");

        var regexMatchPathFirstRegex = regexPathFirst.Match(uriString);
        var regexMatchPathAfter = regexPathAfter.Match(uriString);

        string refinedResult = null;

        switch (addressPart)
        {
            case Basic.Utils.Network.AddressPart.IpAddress: refinedResult = regexMatchPathFirstRegex.Groups["ip"].Value;

                // A missing result, or one containing "/", means the first pattern matched the
                // wrong part, so the second match is used instead.
                if (String.IsNullOrEmpty(refinedResult) || refinedResult.Contains("/"))
                    refinedResult = regexMatchPathAfter.Groups["ip"].Value;

                break;
            case Basic.Utils.Network.AddressPart.Port: refinedResult = regexMatchPathFirstRegex.Groups["port"].Value;

                if (String.IsNullOrEmpty(refinedResult) || refinedResult.Contains("/"))
                    refinedResult = regexMatchPathAfter.Groups["port"].Value;

                break;
            case Basic.Utils.Network.AddressPart.MediaPath: refinedResult = regexMatchPathFirstRegex.Groups["path"].Value;

                if (String.IsNullOrEmpty(refinedResult))
                    refinedResult = regexMatchPathAfter.Groups["path"].Value;

                break;
            case Basic.Utils.Network.AddressPart.KeyOption: refinedResult = regexMatchPathFirstRegex.Groups["keys"].Value;

                if (String.IsNullOrEmpty(refinedResult))
                    refinedResult = regexMatchPathAfter.Groups["keys"].Value;

                break;
        }

        // An empty or missing part returns defaultVal, so callers never receive an empty string
        // from this method.
        if (String.IsNullOrEmpty(refinedResult))
            return defaultVal;

        return refinedResult;
    }

    /// <summary>
    /// Parses the key part first and then takes the path from that result, keeping the same order
    /// as GetPort.
    /// </summary>
    public static string GetMediaPath(string uriString, string defaultVal)
    {
        return GetAddressPart
                    (
                    GetAddressPart(uriString, Basic.Utils.Network.AddressPart.KeyOption, String.Empty),
                    Basic.Utils.Network.AddressPart.MediaPath, defaultVal
                    );
    }

    public static string GetIpAddress(string uriString, string defaultVal)
    {
        // The scheme is removed before the host is parsed, because the ip group would otherwise
        // capture it.
        return GetAddressPart
                    (
                    StripScheme(uriString),
                    Basic.Utils.Network.AddressPart.IpAddress, defaultVal
                    );
    }

    public static string StripScheme(string addr)
    {
        // Only the first "://" is looked for. A string without a scheme is returned unchanged.
        int index = addr.IndexOf("://", StringComparison.Ordinal);

        if (index == -1)
            return addr;

        return addr.Substring(index + "://".Length);
    }

    public static string GetPort(string uriString, string defaultVal)
    {
        return GetAddressPart(
            GetAddressPart(uriString, Basic.Utils.Network.AddressPart.KeyOption, String.Empty),
            Basic.Utils.Network.AddressPart.Port, defaultVal);
    }

    /// <summary>
    /// The host of the address written after the first '%' (the alternative stream's, as GetMediaPath and GetPort
    /// read its path and port), for 006's generic RTSP stream; defaultVal when none is written there.
    /// </summary>
    public static string GetAlternateHost(string uriString, string defaultVal)
    {
        return GetIpAddress(GetAddressPart(uriString, Basic.Utils.Network.AddressPart.KeyOption, String.Empty), defaultVal);
    }

    /// <summary>
    /// Возвращает IP-адрес устройства распарсив его из адресной строки
    /// </summary>
    /// <param name="addr">Адреса строка, в которой содержится IP-адрес</param>
    /// <returns>Извлеченный IP-адрес</returns>
    [Obsolete("Используй GetIpAddress у ConnectionParameters")]
    public static string ParseIpAddress(string addr)
    {
        try
        {
            var res = GetAddressPart(addr, Basic.Utils.Network.AddressPart.IpAddress, addr);
            if (String.IsNullOrEmpty(res))
                throw new SubStreamException("Не удалось распарсить IP-адрес из адресной строки {1C09D6E0-8FE1-49A7-8600-14E7FB520374}");
            return res;
        }
        catch (Exception e)
        {
            Logger.WriteExceptionInfo(e, "Не удалось распарсить IP-адрес из строки адреса. {3A5FD891-0500-4774-BE77-04E2C0265D01}");
            return String.Empty;
        }
    }

    /// <summary>
    /// Пытается распарсить номер порта сетевого соединения из строки содержащей, в том числе корректный порт
    /// </summary>
    /// <param name="addr">Строка адреса, из которой осуществляется попытка парсинга</param>
    /// <param name="defaultValue">Значение, которое будет возвращено если не удастся выполнить парсинг данных</param>
    /// <returns>Порт, для сетевого соединения</returns>
    [Obsolete("Используй GetNetworkPortFromAddress у ConnectionParameters")]
    public static int ParsePort(string addr, int defaultValue = 80)
    {
        try
        {
            // Falls back to defaultValue both when no port is found and when the port text is not
            // a number.
            return StringExtensions.ParseIntOrDefault(GetAddressPart(addr, Basic.Utils.Network.AddressPart.Port, defaultValue.ToString(System.Globalization.CultureInfo.InvariantCulture)), defaultValue);
        }
        catch (Exception e)
        {
            Logger.WriteExceptionInfo(e, "Не удалось распарсить Порт из строки адреса. {D7DC3CD7-B140-43CC-8A04-698031DA3222}");
            return defaultValue;
        }
    }

    /// <summary>
    /// Joins a relative URL onto an absolute base URL (the SDP resolver's control URLs).
    /// </summary>
    public static string CombineUrl(string baseUrl, string relativeUrl)
    {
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

    public static bool IsAbsoluteUrl(string url)
    {
        var uri = new Uri(url, UriKind.RelativeOrAbsolute);

        // Mono takes "/path" for an absolute file URI; as on .NET it is a relative one here.
        return uri.IsAbsoluteUri && !url.StartsWith("/");
    }
}
