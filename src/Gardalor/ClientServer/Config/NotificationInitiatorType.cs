/*
 * Notification sources, each tagged with a Russian display detail. UserOrGroup and Other carry
 * Browsable(false), which hides them from property browsing.
 */
using System.ComponentModel;

namespace Gardalor.ClientServer.Config
{
    public enum NotificationInitiatorType
    {
        [Detail("Оповещение от камеры")] Camera,
        [Detail("Оповещение от сервера")] Server,
        [Detail("Оповещение от лицензее")] License,

        [Detail("Оповещение от пользователя или группы"), Browsable(false)]
        UserOrGroup,

        [Detail("Другое оповещение"), Browsable(false)] Other
    }
}
