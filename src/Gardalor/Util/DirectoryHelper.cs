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
		/// Copies the folder with its subfolders into dist; false when it could not be copied.
		/// </summary>
		public static bool TryCopyDirectory(string source, string dist)
		{
			try
			{
				var sourceInfo = new DirectoryInfo(source);
				Directory.CreateDirectory(dist);
				foreach (var file in sourceInfo.GetFiles())
					file.CopyTo(Path.Combine(dist, file.Name), true);
				foreach (var folder in sourceInfo.GetDirectories())
					if (!TryCopyDirectory(folder.FullName, Path.Combine(dist, folder.Name)))
						return false;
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
