/// <summary>
/// Lowercase request-type names that the router matches after lowercasing incoming types.
/// </summary>
internal class RequestTypes {
	public const string RealTimeFrameRequestType = "getrealtimeframe";
	public const string ArchiveFrameRequestType = "getarchiveframe";
	public const string ServerInfoRequestType = "getserverinfo";
}  // RequestTypes
