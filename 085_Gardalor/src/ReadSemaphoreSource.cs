/*
 * Hands out leases over one shared semaphore, so when the options enable it, at most MaxReadCount
 * leases hold a slot at the same time.
 */
using System.Threading;

using Gardalor.Archiving;



internal class ReadSemaphoreSource : IArchiveCursorSource
{
  private readonly SemaphoreOptions options;
  private readonly Semaphore semaphore;

  public ReadSemaphoreSource(SemaphoreOptions writeOptions)
  {
    options = writeOptions;
    if (options.Enable)
    {
      // The initial and maximum counts are equal, so all slots start free. When disabled, the
      // semaphore stays null and leases never touch it.
      semaphore = new Semaphore(writeOptions.MaxReadCount, writeOptions.MaxReadCount);
    }
  }

  public SemaphoreLease _sLlRbAnkBCWojB4oP42q6xgBwxc() => new SemaphoreLease(semaphore, options);

  public SemaphoreLease _sLlRbAnkBCWojB4oP42q6xgBwxc(int waitTimeOut) => new SemaphoreLease(semaphore, options, waitTimeOut);
}
