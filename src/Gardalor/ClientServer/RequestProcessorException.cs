using System;
using System.Runtime.Serialization;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// A raw request could not be answered; the message says why (the processor that catches it answers with it).
	/// </summary>
	[Serializable]
	public class RequestProcessorException : GardalorException
	{
		public RequestProcessorException(string message) : base(message)
		{
		}

		protected RequestProcessorException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
