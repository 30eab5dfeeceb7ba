/*
 * Controls a worker that runs under a cancellation token and can be paused, resumed, reset,
 * cancelled, reprioritized, or waited on through TryWait.
 */
using System.Threading;

using System.CodeDom.Compiler;



using System.Runtime.CompilerServices;


using System.Runtime.Versioning;

public interface IWorker
{
  bool IsRunning
  {
    get;
  }
  bool TryWait(System.Threading.CancellationToken cancellationToken);
  void Pause();
  void Run(System.Threading.CancellationToken cancellationToken);
  void SetPriority(int priority);
  void Reset();
  void Resume();
  void Cancel();
}
