using System;
using Gardalor.ClientServer;

namespace ConfigStorage.RequestProcessors
{
	/// <summary>
	/// Passes a request this server cannot answer on to the server that can (the request's own addresses): a command
	/// comes back as the exception it ended in (null when done), a streamed request as the first object of its answer.
	/// </summary>
	internal static class PostServerRequestProcessor
	{
		public static Exception PostCommandRequest(CommandRequest request)
		{
			try
			{
				CommandServerFacade.ExecuteCommand(request);
				return null;
			}
			catch (Exception ex)
			{
				return ex;
			}
		}

		public static object GetProxyRequest(ServerRequest request)
		{
			return ServerExecutor.Execute(request);
		}
	}
}
