// The client's request senders (065's RoughFragmentLoader, ArchiveEventsService) name the one-request client ServerClient:
// 065's RequestExecutor (the same constructor, Execute and Dispose).
global using ServerClient = Gardalor.ClientServer.RequestExecutor;
