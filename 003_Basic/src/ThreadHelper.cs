using System;
using System.Threading;

/// <summary>
/// Абстракция для работы с потоками и их комфортного создания (исключает необходимость постоянно указывать размер стека)
/// </summary>
public static class ThreadHelper
{
    #region Конфигурация

    /// <summary>
    /// Стартовый размер стека алокируемого динамически
    /// </summary>
    public const int DefaultStackSize = 100*1024; //100KB

    #endregion

    /// <summary>
    /// Блокирует текущий поток на заданное количество миллисекунд
    /// </summary>
    /// <param name="ms">Кол-во миллисекунд, на которое необходимо заблокировать текущий поток</param>
    [Obsolete("Устарело от 01.10.2014. Следует использовать класс DelayMaker либо метод Thread.Sleep")]
    public static void SleepSafely(int ms)
    {
        // An interrupt during the sleep is swallowed, and the thread simply wakes up early.
        try
        {
            System.Threading.Thread.Sleep(ms);
        }
        catch (ThreadInterruptedException)
        {
        }
    }

    // The name the stream drivers call SleepSafely by.
    public static void Wait(int ms) { SleepSafely(ms); }

    /// <summary>
    /// Останавливает поток.
    /// </summary>
    /// <remarks>Если поток еще выполняется, прерывается его блокировка (с генерацией 
    /// <see cref="ThreadInterruptedException"/>) и вызывается <see cref="Thread.Abort()"/></remarks>
    /// <param name="thread">Поток выполнения</param>
    public static void StopThread(this Thread thread)
    {
        if (thread == null)
            throw new ArgumentNullException("thread");

        // Abort wakes a thread blocked in Sleep, Wait or Join and ends it (an Interrupt just before it made Mono's
        // runtime abort the whole process while raising the ThreadAbortException: README). A thread that has
        // already finished is left alone.
        if (thread.IsAlive)
        {
            thread.Abort();
        }
    }
}
