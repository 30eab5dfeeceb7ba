/*
 * Classifies an OperatingSystem by its Platform value as belonging to the Unix or the Windows
 * family.
 */
using System;

public static class OperatingSystemExtensions
{
  public static bool IsUnix(this OperatingSystem os)
  {
    // Only PlatformID.Unix counts; PlatformID.MacOSX gives false.
    if (os.Platform == PlatformID.Unix)
      return true;

    return false;
  }

  public static bool IsWindows(this OperatingSystem os)
  {
    var platform = os.Platform;
    if (platform == PlatformID.Win32NT || platform == PlatformID.Win32S || platform == PlatformID.Win32Windows || platform == PlatformID.WinCE)
      return true;

    return false;
  }
}
