using System;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;

/// <summary>
/// Проверяет авторизацию и права пользователей по текущей конфигурации.
/// </summary>
class AuthorizationService
{
    private readonly ICommonConfigSource _configStorageReader;
    private readonly ConnectionSettings _connectionSettings;

    /// <summary>
    /// Конструктор сервиса авторизации.
    /// </summary>
    /// <param name="configStorageReader">Для получения конфигурации.</param>
    /// <param name="connectionSettings">Настройки подключения.</param>
    public AuthorizationService(ICommonConfigSource configStorageReader,
        ConnectionSettings connectionSettings)
    {
        if (configStorageReader == null)
        {
            throw new ArgumentNullException(nameof(configStorageReader));
        }
        _configStorageReader = configStorageReader;

        _connectionSettings = connectionSettings;
    }

    /// <summary>
    /// Взять информацию об авторизации.
    /// </summary>
    /// <param name="authInfo">Информация об авторизации.</param>
    /// <param name="request">Информация, о запрашиваемой авторизации.</param>
    /// <returns>Авторизован ли пользователь.</returns>
    /// <Exception cref="ArgumentNullException">Выбрасывается в случае, если на вход был передан null.</Exception>
    /// <Exception cref="ConfigStorageCorruptedException">Выбрасывается в случае ошибки при десериализации конфига.</Exception>
    public bool IsAuthorized(AuthInfo authInfo, string request)
    {
        if (authInfo == null)
        {
            throw new ArgumentNullException(nameof(authInfo));
        }

        CommonConfig storageConfig;
        try
        {
            storageConfig = _configStorageReader.GetConfig();
        }
        catch (ConfigStorageCorruptedException)
        {
            throw;
        }
        catch (Exception exception)
        {
            ConfigStorageLoggers.LogExceptionInfo(exception,
                    "auth. Невозможно произвести авторизацию: невозможно получить конфиг.");
            return false;
        }

        var isCredentialsRight = storageConfig.GetAuthorizedUser(authInfo) != null || storageConfig.CheckSuperUser(authInfo);

        if (isCredentialsRight == false)
        {
            ConfigStorageLoggers.LogExceptionInfo(null, $"Ошибка авторизации. Request = {request}, user: {authInfo.UserName}.");
        }

        return isCredentialsRight;
    }

    /// <summary>
    /// Может ли пользователь сохранять/удалять конфигурацию.
    /// </summary>
    /// <param name="authInfo">Информация об авторизации.</param>
    /// <param name="request">Информация, о запрашиваемой авторизации.</param>
    /// <returns>Может ли пользователь одну из двух настроек.</returns>
    public bool CanConfigure(AuthInfo authInfo, string request)
    {
        CommonConfig storageConfig = _configStorageReader.GetConfig();

        if (IsSuperUserAuthInfo(authInfo, storageConfig))
        {
            return true;
        }

        var authorizedUser = storageConfig.GetAuthorizedUser(authInfo);
        if (authorizedUser == null)
        {
            return false;
        }

        var canConfigure = authorizedUser.Group.CanConfigure;
        return canConfigure;
    }

    /// <summary>
    /// Может ли пользователь изменять конфигурацию видеостены.
    /// </summary>
    /// <param name="authInfo">Информация об авторизации.</param>
    /// <param name="request">Информация, о запрашиваемой авторизации.</param>
    /// <returns>Может ли пользователь изменять конфигурацию.</returns>
    /// <Exception cref="ArgumentNullException">Выбрасывается в случае, если на вход был передан null.</Exception>
    public bool CanConfigureVideowall(AuthInfo authInfo, string request)
    {
        if (authInfo == null)
        {
            throw new ArgumentNullException(nameof(authInfo));
        }

        CommonConfig storageConfig = _configStorageReader.GetConfig();

        if (IsSuperUserAuthInfo(authInfo, storageConfig))
        {
            return true;
        }

        var authorizedUser = storageConfig.GetAuthorizedUser(authInfo);
        if (authorizedUser == null)
        {
            return false;
        }

        var canModifyVideowallConfig = authorizedUser.Group.CanConfigureVideowall;
        return canModifyVideowallConfig;
    }

    /// <summary>
    /// Может ли пользователь просматривать и изменять конфигурацию видеостены.
    /// </summary>
    /// <param name="authInfo">Информация об авторизации.</param>
    /// <param name="request">Информация, о запрашиваемой авторизации.</param>
    /// <returns>Может ли пользователь изменять конфигурацию.</returns>
    /// <Exception cref="ArgumentNullException">Выбрасывается в случае, если на вход был передан null.</Exception>
    public bool CanBrowseVideowall(AuthInfo authInfo, string request)
    {
        if (authInfo == null)
        {
            throw new ArgumentNullException(nameof(authInfo));
        }

        CommonConfig storageConfig = _configStorageReader.GetConfig();

        if (IsSuperUserAuthInfo(authInfo, storageConfig))
        {
            return true;
        }

        var authorizedUser = storageConfig.GetAuthorizedUser(authInfo);
        if (authorizedUser == null)
        {
            return false;
        }

        var canGetVideowallConfig = authorizedUser.Group.CanBrowsingVideowall || authorizedUser.Group.CanConfigureVideowall;
        return canGetVideowallConfig;
    }

    public bool IsUserBlocked2(AuthInfo authInfo)
    {
        if (authInfo == null)
        {
            throw new ArgumentNullException(nameof(authInfo));
        }
        var blockUnit = new UserBlockChecker(new CommonConfigHolder(_configStorageReader.GetConfig()), new BlockingRules(), new BlockHistory());
        return blockUnit.IsUserBlocked(authInfo);
    }

    /// <summary>
    /// Является ли пользователь администратором.
    /// </summary>
    /// <param name="authInfo">Информация об авторизации.</param>
    /// <returns>Является ли пользователь администратором.</returns>
    public bool IsAdmin(AuthInfo authInfo)
    {
        CommonConfig storageConfig = _configStorageReader.GetConfig();

        if (IsSuperUserAuthInfo(authInfo, storageConfig))
        {
            return true;
        }

        var authorizedUser = storageConfig.GetAuthorizedUser(authInfo);

        return authorizedUser != null && authorizedUser.Group.IsAdmin;
    }

    private bool IsSuperUserAuthInfo(AuthInfo authInfo, CommonConfig storageConfig)
    {
        var superUserAuthInfo = AuthInfo.CreateFromStrings(storageConfig.SuperUser, storageConfig.SuperPass);

        return authInfo.UserName == superUserAuthInfo.UserName &&
            authInfo.Password.Equals(superUserAuthInfo.Password, StringComparison.OrdinalIgnoreCase) &&
            authInfo.UserType == superUserAuthInfo.UserType;
    }

    public bool CanUseServer(AuthInfo authInfo, Guid serverId)
    {
        CommonConfig storageConfig = _configStorageReader.GetConfig();

        if (IsAdmin(authInfo))
        {
            return true;
        }
            
        var user = storageConfig.GetAuthorizedUser(authInfo);
        if (user == null)
        {
            return false;
        }

        var channelsBindingsOnServer = storageConfig.ChannelsBindings.Values
            .Where(cb => cb.ServerId == serverId ||
                cb.ReplicationServerId == serverId || cb.ReservedServerId == serverId || cb.VideoAnalyticsServerId == serverId);

        foreach (ChannelBindings channelBindings in channelsBindingsOnServer)
        {
            bool currentGroupConfigureForbidden = channelBindings.IsConfigureForbidden(user.Group);

            if (currentGroupConfigureForbidden)
            {
                return false;
            }
        }

        return true;
    }
}
