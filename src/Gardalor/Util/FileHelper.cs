using System.IO;

namespace Gardalor.Util
{
	/// <summary>
	/// Whole-file reads and writes; a write creates the file's folder first.
	/// </summary>
	public static class FileHelper
	{
		public static bool Exists(string path)
		{
			return File.Exists(path);
		}

		/// <summary>
		/// Deletes the file; a missing file or a failed delete gives false.
		/// </summary>
		public static bool TryDeleteIfExist(string path)
		{
			try
			{
				if (!File.Exists(path))
					return false;
				File.Delete(path);
				return true;
			}
			catch (System.Exception)
			{
				return false;
			}
		}

		public static byte[] ReadAllBytes(string path)
		{
			return File.ReadAllBytes(path);
		}

		public static void WriteAllBytes(string path, byte[] data)
		{
			var directory = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));
			if (!string.IsNullOrEmpty(directory))
				Directory.CreateDirectory(directory);
			File.WriteAllBytes(path, data);
		}
	}
}
