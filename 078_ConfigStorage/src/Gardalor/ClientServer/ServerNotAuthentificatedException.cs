using System;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// No user of the configuration has the login and password given.
	/// </summary>
	[Serializable]
	public class ServerNotAuthentificatedException : Exception
	{
		public ServerNotAuthentificatedException(string message)
			: base(message)
		{
		}
	}
}
