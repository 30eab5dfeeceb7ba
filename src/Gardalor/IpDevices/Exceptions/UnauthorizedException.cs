using System;

namespace Gardalor.IpDevices.Exceptions
{
	/// <summary>The device refused the login and password (HTTP 401 or the device's own refusal).</summary>
	[Serializable]
	public class UnauthorizedException : GardalorException
	{
		public UnauthorizedException()
		{
		}

		public UnauthorizedException(string message) : base(message)
		{
		}
	}
}
