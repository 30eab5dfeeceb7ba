/// <summary>
/// Declares a queue of sync intervals: enqueue one, or try to dequeue one.
/// </summary>
internal interface ISyncMonitor
{
	bool TryDequeueInterval(out ISyncInterval interval);

	void EnqueueInterval(ISyncInterval interval);
}
