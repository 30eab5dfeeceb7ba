using System;
using System.Runtime.Serialization;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// No user of the configuration has the login and password given.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ServerNotAuthentificatedException : Exception
	{
		protected ServerNotAuthentificatedException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public ServerNotAuthentificatedException(string message)
			: base(message)
		{
		}
	}
}
