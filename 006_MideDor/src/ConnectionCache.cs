using System.Collections.Generic;

/// <summary>
/// Статический класс для хранения общих данных между экземплярами FrameReceiver
/// </summary>
public static class ConnectionCache
{
    /// <summary>
    /// Получает или задает список подключений
    /// </summary>
    public static Dictionary<string, StreamConnection> Connections;

    /// <summary>
    /// Объект для синхронизации
    /// </summary>
    public static object SyncRoot;

    /// <summary>
    /// Конструктор класса по умолчанию
    /// </summary>
    static ConnectionCache()
    {
        // Created in the static constructor, so the lock object and the dictionary exist before
        // any receiver first touches the cache.
        SyncRoot = new object();
        // Keyed by "address:port", so every receiver that targets the same server shares one
        // connection.
        Connections = new Dictionary<string, StreamConnection>();
    }
}
