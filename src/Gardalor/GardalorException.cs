using System;
using System.Runtime.Serialization;

namespace Gardalor
{
	/// <summary>
	/// An error of the program's own rules (not of the platform); the classes of its particular errors derive from it.
	/// </summary>
	[Serializable]
	public class GardalorException : Exception
	{
		public GardalorException()
		{
		}

		public GardalorException(string message) : base(message)
		{
		}

		public GardalorException(string message, Exception inner) : base(message, inner)
		{
		}

		protected GardalorException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
