/// <summary>The work a WorkerThread runs, given the thread's context (its state and stop signal).</summary>
public delegate void ListenHandler(ThreadContext context);
