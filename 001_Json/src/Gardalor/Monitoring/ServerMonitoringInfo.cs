namespace Gardalor.Monitoring
{
	/// <summary>
	/// A server's state as its monitoring answer gives it (ServerInfoRequestProcessor fills it, ServerInfoPoller reads
	/// it, ServerInformationMessage carries it). Its members come in with the server's side that fills them.
	/// </summary>
	public class ServerMonitoringInfo
	{
	}
}
