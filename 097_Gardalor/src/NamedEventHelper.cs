using System.Threading;

/// <summary>
/// Создание и открытие именованных системных событий.
/// </summary>
internal static class NamedEventHelper
{
    /// <summary>
    /// Создает именованный системный объект синхронизации потоков.
    /// </summary>
    /// <param name="name">Имя объекта.</param>
    /// <param name="initialState">Изначальное состояние объекта: установлен или сброшен.</param>
    /// <returns></returns>
    public static EventWaitHandle CreateEventWaitHandle(string name, bool initialState)
    {
        // Creation goes through the platform provider, while opening uses
        // EventWaitHandle.OpenExisting directly.
        return MutexFactory.GetInstance().GetPlatformProvider().CreateEventWaitHandle(name, initialState);
    }


    /// <summary>
    /// Открывает существующий системный объект.
    /// </summary>
    /// <param name="name">Имя объекта.</param>
    /// <returns></returns>
    public static EventWaitHandle OpenEventWaitHandle(string name)
    {
        // Throws if no event with this name exists yet, so the creating side must run first.
        return EventWaitHandle.OpenExisting(name);
    }
}
