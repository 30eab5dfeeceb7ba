// The namespace that QueueCounterPluginUtil imports ("using") and that no class of the build stands in yet.
namespace Gardalor.Rest.Exceptions.ErrorCode { }
