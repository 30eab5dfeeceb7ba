using System;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// The store's client side of binary requests (ServerExecutor): a request's answer read as the type the caller
	/// expects, and a command's failure handed back instead of thrown.
	/// </summary>
	public static class ServerRequestExecutor
	{
		public static TResult ExecuteRequest<TResponse, TResult>(ServerRequest request) where TResponse : TResult
		{
			return (TResponse)ServerExecutor.Execute(request);
		}

		/// <summary>Null when the command was carried out; otherwise what it failed with.</summary>
		public static Exception ExecuteCommand(CommandRequest request)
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
	}
}
