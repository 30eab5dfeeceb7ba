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

		/// <summary>
		/// The total size in bytes of the folder's files (with recursive, of its subfolders' files too); a missing
		/// folder gives 0.
		/// </summary>
		public static long GetDirectorySize(string path, bool recursive)
		{
			if (!Directory.Exists(path))
				return 0;
			long size = 0;
			foreach (string file in Directory.GetFiles(path, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
				size += new FileInfo(file).Length;
			return size;
		}
	}
}
