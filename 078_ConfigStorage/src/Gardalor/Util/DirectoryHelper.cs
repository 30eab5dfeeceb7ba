using System;
using System.IO;

namespace Gardalor.Util
{
	public static class DirectoryHelper
	{
		/// <summary>
		/// Deletes the folder with everything in it; a missing folder or a failed delete gives false.
		/// </summary>
		public static bool TryDeleteDirectoryWithFiles(string path)
		{
			try
			{
				if (!Directory.Exists(path))
					return false;
				Directory.Delete(path, true);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
