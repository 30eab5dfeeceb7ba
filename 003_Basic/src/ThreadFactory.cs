using System;
using System.Threading;

/// <summary>
/// Создание фоновых потоков с заданным размером стека
/// </summary>
public static class ThreadFactory
{
    /// <summary>
    /// Создает фоновый поток
    /// </summary>
    /// <param name="start">Метод, выполняемый потоком</param>
    /// <returns>Созданный поток</returns>
    [Obsolete("Используй версию с указанием имени", false)]
    public static Thread Create(ParameterizedThreadStart start)
    {
        // All threads created here are background threads, so they do not keep the process alive
        // on exit. The stack is DefaultStackSize, 100 KB.
        return new Thread(start, ThreadHelper.DefaultStackSize) { IsBackground = true };
    }

    /// <summary>
    /// Создает фоновый поток
    /// </summary>
    /// <param name="start">Метод, выполняемый потоком</param>
    /// <returns>Созданный поток</returns>
    [Obsolete("Используй версию с указанием имени", false)]
    public static Thread Create(ThreadStart start)
    {
        return new Thread(start, ThreadHelper.DefaultStackSize) { IsBackground = true };
    }

    /// <summary>
    /// Создает именованный фоновый поток
    /// </summary>
    /// <param name="name">Имя потока</param>
    /// <param name="start">Метод, выполняемый потоком</param>
    /// <returns>Созданный поток</returns>
    public static Thread Create(string name, ParameterizedThreadStart start)
    {
        // Named threads are easier to identify in debuggers and logs. The stack size and
        // background flag are the same as in the unnamed versions.
        return new Thread(start, ThreadHelper.DefaultStackSize) { Name = name, IsBackground = true };
    }

    /// <summary>
    /// Создает именованный фоновый поток
    /// </summary>
    /// <param name="name">Имя потока</param>
    /// <param name="start">Метод, выполняемый потоком</param>
    /// <returns>Созданный поток</returns>
    public static Thread Create(string name, ThreadStart start)
    {
        return new Thread(start, ThreadHelper.DefaultStackSize) { Name = name, IsBackground = true };
    }
}
