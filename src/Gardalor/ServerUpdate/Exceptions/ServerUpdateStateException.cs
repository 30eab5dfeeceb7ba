using System;
using System.Runtime.Serialization;

namespace Gardalor.ServerUpdate.Exceptions
{
	/// <summary>
	/// An update request came while the server's update state does not allow it (the message tells which step).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ServerUpdateStateException : GardalorException
	{
		public ServerUpdateStateException(string message) : base(message)
		{
		}

		protected ServerUpdateStateException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
