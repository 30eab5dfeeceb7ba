using System;
using Gardalor;
using Gardalor.Config;

/// <summary>
/// Доступ к каналам и авторизации пользователей.
/// </summary>
internal interface IChannelAccess
{
    /// <summary>
    /// Возвращает описание канала по его идентификатору.
    /// </summary>
    IChannelDescription GetChannelDescription(Guid channelId);

    /// <summary>
    /// Возвращает описание канала по его номеру.
    /// </summary>
    IChannelDescription GetChannelDescription(int channelIndex);

    /// <summary>
    /// Возвращает авторизованного пользователя или null.
    /// </summary>
    User TryGetAuthorizedUser(string login, string password);

    /// <summary>
    /// Возвращает <see langword="true"/>, если канал запрещен пользователю.
    /// </summary>
    bool IsChannelForbidden(User user, Guid channelId, bool isArchiveMode);

    /// <summary>
    /// Whether the server's RTSP settings let MJPEG channels be streamed.
    /// </summary>
    bool IsMjpegAllowed();

    /// <summary>
    /// Whether requests pass without the user's credentials and rights being checked.
    /// </summary>
    bool SkipAuthorization { get; }
}
