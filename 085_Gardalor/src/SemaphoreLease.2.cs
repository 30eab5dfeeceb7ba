/*
 * Holds one semaphore slot from construction until Dispose when the options enable it, so it
 * belongs in a using block.
 */
using System;
using System.Threading;

using Gardalor.Archiving;



internal class SemaphoreLease : IDisposable
{
  private readonly Semaphore semaphore;
  private readonly bool acquired;
  private readonly SemaphoreOptions options;

  internal SemaphoreLease(Semaphore semaphore, SemaphoreOptions semaphoreOptions, int waitTimeOut)
  {
    options = semaphoreOptions;
    this.semaphore = semaphore;
    if (semaphoreOptions.Enable)
    {
      // Waits up to waitTimeOut milliseconds. Failing to get a slot throws TimeoutException, so no
      // lease object exists and nothing is released.
      acquired = this.semaphore.WaitOne(waitTimeOut);
      if (!acquired)
      {
        throw new TimeoutException("Долгое ожидание на семафоре.");
      }
    }
  }

  /// <summary>
  /// Takes the wait timeout from the options.
  /// </summary>
  internal SemaphoreLease(Semaphore semaphore, SemaphoreOptions semaphoreOptions)
    : this(semaphore, semaphoreOptions, semaphoreOptions.TimeOutMs)
  {
  }

  public void Dispose()
  {
    // Releases only after a successful wait, which also keeps a disabled lease away from its null
    // semaphore.
    if (options.Enable && acquired)
    {
      semaphore.Release();
    }
  }
}
