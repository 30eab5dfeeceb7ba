using System;
using System.Runtime.Serialization;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// The server refused a request because its user has no right to what it asks (the message names the request).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ServerAccessDeniedException : GardalorException
	{
		public ServerAccessDeniedException(string message) : base(message)
		{
		}

		protected ServerAccessDeniedException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
