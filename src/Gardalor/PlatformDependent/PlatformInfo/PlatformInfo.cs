using System;

namespace Gardalor.PlatformDependent.PlatformInfo
{
	/// <summary>
	/// The operating system a server reports.
	/// </summary>
	public enum PlatformOperatingSystem
	{
		Undefined,
		Windows
	}

	/// <summary>
	/// The features a server's platform does not allow.
	/// </summary>
	[Flags]
	public enum PlatformDisabledFeatures
	{
		None = 0
	}
}
