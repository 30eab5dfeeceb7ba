using System;
using System.Runtime.Serialization;

namespace Gardalor.ServerUpdate.Exceptions
{
	/// <summary>An update request that this server cannot take (another product type asked for its update info).</summary>
	[Serializable]
	[GardalorSerializable]
	public class ServerUpdateException : GardalorException
	{
		public ServerUpdateException(string message) : base(message)
		{
		}

		protected ServerUpdateException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
