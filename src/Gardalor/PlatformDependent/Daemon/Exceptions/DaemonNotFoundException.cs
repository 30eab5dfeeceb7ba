using System;

namespace Gardalor.PlatformDependent.Daemon.Exceptions
{
	/// <summary>
	/// The service asked about is not installed (or cannot be asked about); the cause is the inner exception.
	/// </summary>
	public class DaemonNotFoundException : Exception
	{
		public DaemonNotFoundException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
