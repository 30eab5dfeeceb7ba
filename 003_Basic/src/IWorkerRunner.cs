/*
 * Runs an IWorker under the caller's CancellationToken.
 */
using System.Threading;


public interface IWorkerRunner
{
  void RunWorker(IWorker worker, System.Threading.CancellationToken cancellationToken);
}
