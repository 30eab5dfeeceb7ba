using System;
using System.Runtime.Serialization;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// The user's login or password is wrong (the message says so in the client's language).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class IncorrectLoginOrPasswordException : GardalorException
	{
		public IncorrectLoginOrPasswordException(string message) : base(message)
		{
		}

		protected IncorrectLoginOrPasswordException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
