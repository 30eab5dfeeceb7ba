using System;
using Gardalor;

/// <summary>
/// Базовый контракт для HTTP API-ориентированных сервисов.
/// </summary>
public interface IHttpApiServerInfoProvider : IService
{
    /// <summary>
    /// Возвращает набор идентификаторов серверов.
    /// </summary>
    System.Collections.Generic.IEnumerable<Guid> GetServerIds();

    /// <summary>
    /// Возвращает имя сервера по его идентификатору.
    /// </summary>
    string GetServerName(Guid serverId);

    /// <summary>
    /// Возвращает порт сервера по его идентификатору.
    /// </summary>
    int GetServerPort(Guid serverId);

    /// <summary>
    /// Возвращает идентификатор сервера по умолчанию.
    /// </summary>
    Guid GetDefaultServerId();

    /// <summary>
    /// Проверяет имя сервера.
    /// </summary>
    /// <param name="serverName">Имя сервера.</param>
    bool ValidateServerName(string serverName);

    /// <summary>
    /// Возвращает <see langword="true"/>, если лицензия действительна.
    /// </summary>
    bool IsLicenseValid();

    /// <summary>
    /// Возвращает имя хоста.
    /// </summary>
    string GetHostName();

    /// <summary>
    /// Возвращает порт хоста в виде строки.
    /// </summary>
    string GetHostPort();

    /// <summary>
    /// Возвращает описание сервера по его идентификатору.
    /// </summary>
    string GetServerDescription(Guid serverId);
}
