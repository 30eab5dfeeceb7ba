using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;

/// <summary>
/// Класс отвечающий за авторизацию.
/// </summary>
internal class AuthorizationService
{
    private readonly IConfigStorageReader _configStorageReader;

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="AuthorizationService"/>.
    /// </summary>
    /// <param name="configStorageReader">Класс для работы с конфигурацией.</param>
    /// <exception cref="ArgumentNullException">Генерация, если configStorageReader == null.</exception>
    public AuthorizationService(IConfigStorageReader configStorageReader)
    {
        if (configStorageReader == null)
            throw new ArgumentNullException(nameof(configStorageReader));

        this._configStorageReader = configStorageReader;
    }

    /// <summary>
    /// Проверка, что пользователь есть в конфиге (может логиниться).
    /// </summary>
    /// <param name="authInfo">Информация об авторизации.</param>
    /// <param name="request">Запрос.</param>
    /// <returns>Результат.</returns>
    /// <exception cref="ArgumentNullException">Генерация, если authInfo == null.</exception>
    public bool IsAuthorized(AuthInfo authInfo, string request)
    {
        if (authInfo == null)
            throw new ArgumentNullException(nameof(authInfo));

        CommonConfig config;
        try
        {
            config = this._configStorageReader.GetConfig();
        }
        catch (ConfigStorageCorruptedException)
        {
            throw;
        }
        catch (Exception ex)
        {
            LoggerHub.LogExceptionWithMessage(ex, "auth. Невозможно произвести авторизацию: невозможно получить конфиг.");
            return false;
        }
        var result = config.GetAuthorizedUser(authInfo) != null || config.CheckSuperUser(authInfo);
        if (!result)
            LoggerHub.LogExceptionWithMessage(null, $"Ошибка авторизации. Request = {request}, user: {authInfo.UserName}.");

        return result;
    }

    /// <summary>
    /// Проверка, что пользователь может конфигурировать систему.
    /// </summary>
    /// <param name="authInfo">Информация об авторизации.</param>
    /// <param name="request">Запрос.</param>
    /// <returns>Результат.</returns>
    public bool CanConfigure(AuthInfo authInfo, string request)
    {
        var confgiStorageConfig = this._configStorageReader.GetConfig();

        if (this.IsSuperUserAuthInfo(authInfo, confgiStorageConfig))
            return true;

        var userByAuthInfo = confgiStorageConfig.GetAuthorizedUser(authInfo);
        if (userByAuthInfo == null)
            return false;

        return userByAuthInfo.Group.CanConfigure;
    }

    /// <summary>
    /// Проверка, что пользователь может конфигурировать видеостену.
    /// </summary>
    /// <param name="authInfo">Информация об авторизации.</param>
    /// <param name="request">Запрос.</param>
    /// <returns>Результат.</returns>
    /// <exception cref="ArgumentNullException">Генерация, если authInfo == null.</exception>
    public bool CanConfigureVideowall(AuthInfo authInfo, string request)
    {
        if (authInfo == null)
            throw new ArgumentNullException(nameof(authInfo));

        var confgiStorageConfig = this._configStorageReader.GetConfig();

        if (this.IsSuperUserAuthInfo(authInfo, confgiStorageConfig))
            return true;

        var userByAuthInfo = confgiStorageConfig.GetAuthorizedUser(authInfo);
        if (userByAuthInfo == null)
            return false;

        return userByAuthInfo.Group.CanConfigureVideowall;
    }

    /// <summary>
    /// Проверка, что пользователь может просматривать и конфигурировать видеостену.
    /// </summary>
    /// <param name="authInfo">Информация об авторизации.</param>
    /// <param name="request">Запрос.</param>
    /// <returns>Результат.</returns>
    /// <exception cref="ArgumentNullException">Генерация, если authInfo == null.</exception>
    public bool CanBrowseVideowall(AuthInfo authInfo, string request)
    {
        if (authInfo == null)
            throw new ArgumentNullException(nameof(authInfo));

        var confgiStorageConfig = this._configStorageReader.GetConfig();

        if (this.IsSuperUserAuthInfo(authInfo, confgiStorageConfig))
            return true;

        var userByAuthInfo = confgiStorageConfig.GetAuthorizedUser(authInfo);
        if (userByAuthInfo == null)
            return false;

        return userByAuthInfo.Group.CanBrowsingVideowall || userByAuthInfo.Group.CanConfigureVideowall;
    }

    private List<AuthInfo> GetAuthInfos()
    {
        CommonConfig config;
        try
        {
            config = this._configStorageReader.GetConfig();
        }
        catch (ConfigStorageCorruptedException)
        {
            throw;
        }
        catch (Exception ex)
        {
            LoggerHub.LogExceptionWithMessage(ex, "auth. Невозможно произвести авторизацию: невозможно получить конфиг.");
            return new List<AuthInfo>();
        }
        var result = new List<AuthInfo>() { AuthInfo.CreateFromStrings(config.SuperUser, config.SuperPass) };
        result.AddRange(config.Users.Select(user => user.GetAuthInfo()));
        return result;
    }

    /// <summary>
    /// Проверят, что в AuthInfo логин и пароль суперюзера.
    /// </summary>
    /// <param name="authInfo">Информация об авторизации.</param>
    /// <param name="storageConfig">Конфиг.</param>
    /// <returns>Результат.</returns>
    private bool IsSuperUserAuthInfo(AuthInfo authInfo, CommonConfig storageConfig)
    {
        var superUserAuthInfo = AuthInfo.CreateFromStrings(storageConfig.SuperUser, storageConfig.SuperPass);
        return authInfo.UserName == superUserAuthInfo.UserName &&
               authInfo.Password.Equals(superUserAuthInfo.Password, StringComparison.OrdinalIgnoreCase) &&
               authInfo.UserType == superUserAuthInfo.UserType;
    }
}
