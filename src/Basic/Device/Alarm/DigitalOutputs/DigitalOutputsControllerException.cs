/*
 * Exception for digital-output controller failures. It has message and inner-exception
 * constructors, plus the protected serialization constructor that a serializable exception needs
 * to be rebuilt on deserialization.
 */
using System;

namespace Basic.Device.Alarm.DigitalOutputs
{
	[Serializable]
	public class DigitalOutputsControllerException : System.ApplicationException
	{
		public DigitalOutputsControllerException(string message)
			: base(message)
		{
		}

		public DigitalOutputsControllerException(string message, Exception inner)
			: base(message, inner)
		{
		}

		protected DigitalOutputsControllerException(
		System.Runtime.Serialization.SerializationInfo info,
		System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{ }
	}
}
