// WorkerContext, the context 006's worker loops take (its Token ends the loop), is 003's built ThreadContext, which the
// WorkerThread started for such a loop (ListenHandler) hands it.
global using WorkerContext = ThreadContext;
