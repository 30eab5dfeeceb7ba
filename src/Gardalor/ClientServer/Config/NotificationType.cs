/*
 * Two notification severities, error and warning, each tagged with display text.
 */
namespace Gardalor.ClientServer.Config
{
    public enum NotificationType
    {
        [Detail("Ошибка")] Error,
        [Detail("Предупреждение")] Warning
    }
}
