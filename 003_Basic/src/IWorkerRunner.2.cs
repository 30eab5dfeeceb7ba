/*
 * Runs an IWorkerControl under a cancellation token.
 */
using System.Threading;

public interface IWorkerRunner {
	void Execute(IWorkerControl worker, CancellationToken token);
}
