using System;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor.CameraAnalytics.Settings;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

public static class ConnectionParametersExtensions
{
    public static string GetIpAddress(this ConnectionParameters connectionParameters)
    {
        // Takes the host part of Address.
        return AddressParser.GetIpAddress(connectionParameters.Address, null);
    }

    /// <summary> Извлечь из свойства Address сетевой порт. </summary>
    /// <param name="connectionParameters">Свойства подключения.</param>
    /// <param name="defaultPort">Порт по умолчанию.</param>
    /// <returns>Сетевой порт.</returns>
    public static int GetNetworkPortFromAddress(this ConnectionParameters connectionParameters, int defaultPort = 80)
    {
        // A secure connection replaces any caller default with 443; an explicit port in Address
        // still wins.
        if (connectionParameters.IsSecureConnectionEnabled())
        {
            defaultPort = 443;
        }

        var portStr = AddressParser.GetAddressPart(connectionParameters.Address, AddressPart.Port, null);

        if (string.IsNullOrEmpty(portStr))
        {
            return defaultPort;
        }

        // int.Parse throws FormatException or OverflowException on a non-numeric or too large
        // port.
        return int.Parse(portStr);
    }

    /// <summary>
    /// Returns false when the property is absent from the running server's ConnectionParameters.
    /// </summary>
    public static bool IsSecureConnectionEnabled(this ConnectionParameters connectionParameters)
    {
        // The property is read in a separate method so that a missing member raises
        // MissingMethodException when that method is compiled, which this call can catch.
        try
        {
            return IsSecureConnectionEnabledWrapper(connectionParameters);
        }
        catch (MissingMethodException)
        {
            return false;
        }
    }

    public static NetworkCredential GetCredential(this ConnectionParameters connectionParameters)
    {
        return new NetworkCredential(connectionParameters.Login, connectionParameters.Password);
    }

    /// <summary>
    /// Returns value for the network port descriptor.
    /// </summary>
    /// <param name="portDescriptor">The port descriptor.</param>
    /// <returns>The port value.</returns>
    public static int GetExternalNetworkPort(this ConnectionParameters connectionParameters, ExternalNetworkPortDescriptor portDescriptor)
    {
        return connectionParameters.ExternalNetworkPortStorage[portDescriptor.PortKey].PortValue;
    }

    /// <summary> Returns channel number the starts from zero. </summary>
    /// <returns>channel number</returns>
    public static int GetChannelNumberThatStartsFromZero(this ConnectionParameters connectionParameters)
    {
        // Converts one-based numbers to zero-based: 3 gives 2, while 0 and negatives are returned
        // unchanged.
        if (connectionParameters.ChannelNum <= 0)
        {
            return connectionParameters.ChannelNum;
        }

        return connectionParameters.ChannelNum - 1;
    }

    /// <summary> Gets the channel number that starts from one. </summary>
    /// <returns>channel number</returns>
    public static int GetChannelNumberOneIfItIsZero(this ConnectionParameters connectionParameters)
    {
        // Only zero is changed; negatives pass through as they are.
        if (connectionParameters.ChannelNum == 0)
        {
            return 1;
        }

        return connectionParameters.ChannelNum;
    }

    /// <summary>
    /// Извлекает логин и пароль из rtsp строки подключения.
    /// </summary>
    /// <param name="conParam">Строка подключения.</param>
    public static void FillAuthDataFromRtspUrlIfExist(this ConnectionParameters conParam)
    {
        var rtspStr = @"rtsp://";
        if (!conParam.Address.StartsWith(rtspStr))
        {
            return;
        }

        var match = Regex.Match(conParam.Address.Substring(rtspStr.Length).TrimStart('@'), @"(?<login>^[^:@]*)?:?(?<password>[^@]*)?@");
        // Without an '@' there is no match and the existing Login and Password are kept.
        if (!match.Success)
        {
            return;
        }

        var newLogin = match.Groups["login"].Value;
        var newPassword = match.Groups["password"].Value;

        // Only the login is logged.
        LogFacade.LogManager.LogInfo(string.Format("Auth data parsed from rtsp connection string. Login = {0}", newLogin));

        // An empty login or password in the URL still overwrites the stored value.
        conParam.Login = newLogin;
        conParam.Password = newPassword;
    }

    /// <summary> Метод определяет, что включен конкретный встроенный аналитик камеры.</summary>
    /// <param name="connectionParameters">Свойства подключения.</param>
    /// <param name="cameraBuiltInAnalystId">Идентификатор камерной аналитики. </param>
    /// <returns>Флаг включенности аналитика.</returns>
    public static bool IsCameraBuiltInAnalystEnabled(this ConnectionParameters connectionParameters, Guid cameraBuiltInAnalystId)
    {
        // Same compile-time binding guard as for the secure flag: an absent property means the
        // analyst counts as disabled.
        try
        {
            return IsCameraBuiltInAnalystEnabledWrapper(connectionParameters, cameraBuiltInAnalystId);
        }
        catch (MissingMethodException)
        {
            LogFacade.LogDebugMessage(string.Format("Can not determine if camera builtin analyst is enabled ({0}). Suppose it is disabled. Probably new DevicePack is installed on old server.", cameraBuiltInAnalystId));
            return false;
        }
    }

    /// <summary>Whether any built-in analyst of the camera is enabled (006's Bosch video stream asks its metadata then).</summary>
    public static bool IsAnyCameraBuiltAnalystEnabled(this ConnectionParameters connectionParameters)
    {
        var enabledCameraBuiltInAnalystsSettings = connectionParameters.EnabledCameraBuiltInAnalystsSettings;
        return enabledCameraBuiltInAnalystsSettings != null && enabledCameraBuiltInAnalystsSettings.Length > 0;
    }

    /// <summary>Враппер для определения, что требуется подключение по защищенному протоколу.</summary>
    /// <param name="connectionParameters">Свойства подключения.</param>
    /// <returns>Требуется ли защищенное подключение.</returns>
    private static bool IsSecureConnectionEnabledWrapper(ConnectionParameters connectionParameters)
    {
        return connectionParameters.IsSecureConnectionEnabled;
    }

    /// <summary> Враппер для определения, включен ли конкретный встроенный аналитик камеры.</summary>
    /// <param name="connectionParameters">Свойства подключения.</param>
    /// <param name="cameraBuiltInAnalystId">Идентификатор камерной аналитики. </param>
    /// <returns>Флаг включенности аналитика.</returns>
    private static bool IsCameraBuiltInAnalystEnabledWrapper(ConnectionParameters connectionParameters, Guid cameraBuiltInAnalystId)
    {
        var enabledCameraBuiltInAnalystsSettings = connectionParameters.EnabledCameraBuiltInAnalystsSettings;

        // Null settings mean no analyst is enabled.
        if (enabledCameraBuiltInAnalystsSettings == null)
        {
            return false;
        }

        return Array.Exists(enabledCameraBuiltInAnalystsSettings, (s) => s.Id == cameraBuiltInAnalystId);
    }
}
