/*
 * Computes a directory's total size by summing file lengths recursively through every
 * subdirectory.
 */
using System.Linq;
using System.IO;

public static class DirectoryUtils
{
	public static long GetDirectorySize(this DirectoryInfo di)
	{
		return di.GetFiles().Sum(file => file.Length) +
			   di.GetDirectories().Sum(subdir => subdir.GetDirectorySize());
	}
}
