/*
 * Worker controls: start, run with a token, pause, resume, stop, and set priority.
 */
using System.Threading;

public interface IWorkerControl {
	bool IsRunning { get; }
	bool ShouldStop(CancellationToken token);
	void Start();
	void RunAsync(CancellationToken token);
	void SetPriority(int priority);
	void Pause();
	void Resume();
	void Stop();
}
