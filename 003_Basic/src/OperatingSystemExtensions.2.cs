/*
 * Classifies an OperatingSystem by its Platform value alone; values such as MacOSX or Xbox make
 * both methods return false.
 */
using System;

public static class OperatingSystemExtensions
{
	public static bool IsUnix(this OperatingSystem operatingSystem)
	{
		//https://msdn.microsoft.com/ru-ru/library/system.platformid(v=vs.110).aspx
		//Mono compatibility

		if (operatingSystem.Platform == PlatformID.Unix)
		{
			return true;
		}

		return false;
	}

	public static bool IsWindows(this OperatingSystem operatingSystem)
	{
		//https://msdn.microsoft.com/ru-ru/library/system.platformid(v=vs.110).aspx
		//Mono compatibility

		var platform = operatingSystem.Platform;

		// Any of the four Windows platform IDs counts, including Win32S, Win32Windows and WinCE.
		if (platform == PlatformID.Win32NT ||
			platform == PlatformID.Win32S ||
			platform == PlatformID.Win32Windows ||
			platform == PlatformID.WinCE)
		{
			return true;
		}

		return false;
	}
}
