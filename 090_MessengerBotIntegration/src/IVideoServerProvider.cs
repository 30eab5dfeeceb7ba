using System;
using Gardalor;
using Gardalor.ClientServer;

/// <summary>
/// The video server this program runs: its id and its archive (081's VideoServerProvider).
/// </summary>
public interface IVideoServerProvider : IService
{
	Guid ServerUid { get; }

	ArchiveReader ArchiveReader { get; }
}

/// <summary>
/// Sends one request to the video server its addresses name and gives its answer (ServerExecutor's).
/// </summary>
internal class VideoServerHttpClient : IDisposable
{
	private readonly ServerRequest _request;

	public VideoServerHttpClient(ServerRequest request)
	{
		_request = request;
	}

	public object SendRequestAndGetData()
	{
		return ServerExecutor.Execute(_request);
	}

	public void Dispose()
	{
	}
}
