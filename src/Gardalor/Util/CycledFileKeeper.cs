using System;
using System.IO;
using System.Text;

namespace Gardalor.Util
{
	/// <summary>
	/// Keeps one object in a file, with the previous good copy beside it (&lt;file&gt;.bak): a save writes a temporary file,
	/// turns the current file into the backup and the temporary file into the current one, so a read that cannot use
	/// the current file falls back to the backup. With useCache the object last read or saved is held in memory and
	/// handed out as it is; storeAsText keeps a string as plain text instead of serialized.
	/// </summary>
	public class CycledFileKeeper<T>
	{
		private readonly string _filePath;
		private readonly IMcLogger _logger;
		private readonly bool _useCache;
		private readonly bool _storeAsText;
		private readonly object _locker = new object();
		private T _cached;
		private bool _hasCached;

		public CycledFileKeeper(string filePath, IMcLogger logger = null, bool useCache = true, bool storeAsText = false)
		{
			_filePath = filePath;
			_logger = logger;
			_useCache = useCache;
			_storeAsText = storeAsText;
		}

		private string BackupPath => _filePath + ".bak";

		private string TempPath => _filePath + ".tmp";

		public bool TryGetData(out T data)
		{
			lock (_locker)
			{
				if (_useCache && _hasCached)
				{
					data = _cached;
					return true;
				}
			}
			return TryGetDataFromFile(out data);
		}

		public bool TryGetDataFromFile(out T data)
		{
			lock (_locker)
			{
				if (TryRead(_filePath, out data) || TryRead(BackupPath, out data))
				{
					if (_useCache)
					{
						_cached = data;
						_hasCached = true;
					}
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Throws when neither the file nor its backup can be read.
		/// </summary>
		public void UpdateCacheFromFile()
		{
			if (!TryGetDataFromFile(out _))
				throw new IOException($"Не удалось прочитать файл {_filePath}");
		}

		public bool TrySaveData(T data)
		{
			lock (_locker)
			{
				try
				{
					var directory = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(_filePath));
					if (!string.IsNullOrEmpty(directory))
						Directory.CreateDirectory(directory);

					File.WriteAllBytes(TempPath, ToBytes(data));
					if (File.Exists(_filePath))
					{
						if (File.Exists(BackupPath))
							File.Delete(BackupPath);
						File.Move(_filePath, BackupPath);
					}
					File.Move(TempPath, _filePath);

					if (_useCache)
					{
						_cached = data;
						_hasCached = true;
					}
					return true;
				}
				catch (Exception ex)
				{
					_logger?.LogException(ex, $"Не удалось сохранить файл {_filePath}");
					return false;
				}
			}
		}

		public void Clear()
		{
			lock (_locker)
			{
				_cached = default(T);
				_hasCached = false;
				foreach (var path in new[] { _filePath, BackupPath, TempPath })
				{
					try
					{
						if (File.Exists(path))
							File.Delete(path);
					}
					catch (Exception ex)
					{
						_logger?.LogException(ex, $"Не удалось удалить файл {path}");
					}
				}
			}
		}

		private bool TryRead(string path, out T data)
		{
			data = default(T);
			try
			{
				if (!File.Exists(path))
					return false;
				var bytes = File.ReadAllBytes(path);
				if (_storeAsText)
				{
					data = (T)(object)Encoding.UTF8.GetString(bytes);
					return true;
				}
				using (var stream = new MemoryStream(bytes))
					data = BinarySerializer.Deserialize<T>(stream);
				return data != null;
			}
			catch (Exception ex)
			{
				_logger?.LogException(ex, $"Не удалось прочитать файл {path}");
				return false;
			}
		}

		private byte[] ToBytes(T data)
		{
			return _storeAsText ? Encoding.UTF8.GetBytes((string)(object)data) : BinarySerializer.Serialize(data);
		}
	}
}
