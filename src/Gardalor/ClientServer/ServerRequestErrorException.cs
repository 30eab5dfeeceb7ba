using System;
using System.Runtime.Serialization;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// The server could not do what a request asks, or refused it; the message says why.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ServerRequestErrorException : GardalorException
	{
		public ServerRequestErrorException(string message) : base(message)
		{
		}

		protected ServerRequestErrorException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
