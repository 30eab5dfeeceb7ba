using Gardalor;

/// <summary>
/// Алиасы вызова логгера
/// </summary>
public class LogForwarder
{
    /// <summary>
    /// Ссылка на объект логгера (устанавливается при инициализации плагина)
    /// </summary>
    public static IMcLogger Logger;

    /// <summary>
    /// Лог-функция для сообщений типа "Exception"
    /// </summary>
    /// <param name="exception">Исключение</param>
    /// <param name="details">Дополнительная информация</param>
    public static void LogException(System.Exception exception, string details)
    {
        // Logger is static and set during plugin initialisation; before that, every forwarder here
        // throws NullReferenceException.
        Logger.LogException(exception, details);
    }

    /// <summary>
    /// Лог-функция для сообщений типа "Error" (для ошибок в случае использования многоуровневого логгирования)
    /// </summary>
    /// <param name="message">Сообщение</param>
    public static void LogError(string message)
    {
        // Same precondition as LogException: Logger must already be assigned.
        Logger.LogError(message);
    }

    /// <summary>
    /// Лог-функция для сообщений типа "Debug" (для вывода отладочной информации)
    /// </summary>
    /// <param name="message">Сообщение</param>
    public static void LogDebug(string message)
    {
        // Debug output goes through the same logger, so it also depends on initialisation having
        // run first.
        Logger.LogDebug(message);
    }


    /// <summary>
    /// Лог-функция для сообщений типа "Debug" c исключением
    /// </summary>
    /// <param name="exception">Исключение</param>
    /// <param name="message">Сообщение</param>
    public static void LogDebugException(System.Exception exception, string message)
    {
        // Passes the exception and message in that order, which differs from LogException's order
        // of exception then details.
        Logger.LogDebugException(exception, message);
    }
} 
