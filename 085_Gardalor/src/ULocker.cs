using System.Threading;
using Gardalor.Archiving;


/// <summary>
/// Класс предоставляет терминатор для создания объекта SemaphoreLease и захватывания семафора
/// </summary>
internal class ULocker : ICursorProvider
{
    private readonly Semaphore _semaphore;
    private readonly SemaphoreOptions _semaphoreOptions;

    public ULocker(SemaphoreOptions semaphoreOptions)
    {
        _semaphoreOptions = semaphoreOptions;
        // When disabled no semaphore is created, and leases never touch the null reference because
        // they check Enable first.
        if (_semaphoreOptions.Enable)
        {
            // Initial and maximum counts are equal, so at most MaxReadCount leases can be held at
            // once.
            _semaphore = new Semaphore(semaphoreOptions.MaxReadCount, semaphoreOptions.MaxReadCount);
        }
    }

    /// <summary>
    /// Создаёт объект класса SemaphoreLease, что автоматически приводит
    /// для захвата семафора, если в настройках это разрешено.
    /// 
    /// Если по истечении заданного времени семафор не будет захвачен, 
    /// то возникнет исключение TimeoutException
    /// </summary>
    /// <returns>созданный объект SemaphoreLease</returns>
    public SemaphoreLease GetCursor()
    {
        // Waits up to the configured TimeOutMs. Dispose the lease, for example with using, to give
        // the slot back.
        return new SemaphoreLease(_semaphore, _semaphoreOptions);
    }

    /// <summary>
    /// Создаёт объект класса SemaphoreLease с заданным интервалом ожидания, что автоматически 
    /// приводит для захвата семафора, если в настройках это разрешено.
    ///
    /// Если по истечении заданного времени семафор не будет захвачен, 
    /// то возникнет исключение TimeoutException
    /// </summary>
    /// <param name="timeout">Время ожидания</param>
    /// <returns>созданный объект SemaphoreLease</returns>
    public SemaphoreLease GetCursor(int timeout)
    {
        // The timeout is in milliseconds and is passed to WaitOne. Infinite (-1) waits without
        // limit.
        return new SemaphoreLease(_semaphore, _semaphoreOptions, timeout);
    }
}
