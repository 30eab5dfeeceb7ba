using System;
using System.Threading;
using Gardalor.Archiving;


/// <summary>
/// Класс предоставляющий механизм упрощённого захвата семафора
/// </summary>
internal class SemaphoreLease : IDisposable
{
    private readonly Semaphore _semaphore; //cсылка на семафор
    private readonly bool _locked; //захвачен, семафор или нет
    private readonly SemaphoreOptions _semaphoreOptions;

    /// <summary>
    /// конструктор
    /// </summary>
    /// <param name="semaphore">Объект семафора</param>
    /// <param name="timeout">Время ожидания</param>
    /// <exception cref="TimeoutException">Истекло время ожидания обработки</exception>
    internal SemaphoreLease(Semaphore semaphore, SemaphoreOptions semaphoreOptions, int timeout)
    {
        _semaphoreOptions = semaphoreOptions;
        _semaphore = semaphore;

        //Если захват семафора разрешен
        if (semaphoreOptions.Enable)
        {
            // When disabled, nothing is acquired and Dispose releases nothing.
            _locked = _semaphore.WaitOne(timeout);
            if (!_locked)
            {
                // Throwing from the constructor means no lease exists to dispose, so the semaphore
                // is not released for a failed wait.
                throw new TimeoutException("Долгое ожидание на семафоре.");
            }
        }
    }

    internal SemaphoreLease(Semaphore semaphore, SemaphoreOptions semaphoreOptions)
        : this(semaphore, semaphoreOptions, semaphoreOptions.TimeOutMs)
    { }

    /// <summary>
    /// Освобождает захваченный семафор
    /// </summary>
    public void Dispose()
    {
        // Releases only what this lease acquired. Disposing the same lease twice would release
        // twice.
        if (_semaphoreOptions.Enable && _locked)
        {
            _semaphore.Release();
        }
    }
}
