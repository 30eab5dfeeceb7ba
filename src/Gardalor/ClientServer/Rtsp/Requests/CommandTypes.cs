namespace Gardalor.ClientServer.Rtsp.Requests
{
	/// <summary>
	/// What a client's request on the RTSP port is (RtspCommandsBuilder.GetCommandType): one of the RTSP methods the
	/// server serves, one of the two halves of RTSP tunnelled over HTTP, or none of them.
	/// </summary>
	public enum CommandTypes
	{
		None,
		Unknown,
		Options,
		Describe,
		Setup,
		Play,
		Pause,
		Teardown,
		GetParameter,
		HttpGet,
		HttpPost
	}
}
