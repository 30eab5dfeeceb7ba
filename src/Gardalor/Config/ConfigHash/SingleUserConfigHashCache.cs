using System;
using System.IO;

namespace Gardalor.Config.ConfigHash
{
	/// <summary>
	/// The configuration hashes the server has computed for its users (SingleUserConfigHashProvider), on disk: one file
	/// per configuration id and user id under the "ConfigHashes" folder of the given folder.
	/// </summary>
	public class SingleUserConfigHashCache
	{
		private readonly string _folder;

		public SingleUserConfigHashCache(string appDataPath)
		{
			_folder = Path.Combine(appDataPath, "ConfigHashes");
		}

		/// <summary>The hash saved for the configuration and user; null when none is.</summary>
		public string GetConfigHash(Guid configId, Guid userId)
		{
			var path = GetPath(configId, userId);
			return File.Exists(path) ? File.ReadAllText(path) : null;
		}

		public void SaveConfigHash(string hash, Guid configId, Guid userId)
		{
			Directory.CreateDirectory(_folder);
			File.WriteAllText(GetPath(configId, userId), hash);
		}

		public void ClearCache()
		{
			if (Directory.Exists(_folder))
				Directory.Delete(_folder, true);
		}

		private string GetPath(Guid configId, Guid userId)
		{
			return Path.Combine(_folder, configId.ToString("N") + "_" + userId.ToString("N"));
		}
	}
}
