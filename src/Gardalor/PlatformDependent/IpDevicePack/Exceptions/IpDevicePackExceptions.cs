using System;

namespace Gardalor.PlatformDependent.IpDevicePack.Exceptions
{
	/// <summary>
	/// The IP device pack is not installed on this machine (its install path is not in the registry).
	/// </summary>
	public class IpDevicePackNotFoundException : Exception
	{
		public IpDevicePackNotFoundException() : base("The IP device pack is not installed.")
		{
		}
	}

	/// <summary>
	/// The IP device pack is installed but its libraries are missing or do not agree on their version.
	/// </summary>
	public class BadIpDevicePackException : Exception
	{
		public BadIpDevicePackException(string message) : base(message)
		{
		}
	}
}
