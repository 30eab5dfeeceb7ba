/*
 * Chooses a write buffer size in bytes for the drive that holds a path, using the upper size for
 * network drives.
 */
using System.IO;

internal class WriteBufferSizer
{
	private const int DefaultLowerBufferSize = 1;
	private const int DefaultUpperBufferSize = 2 * 1024 * 1024;

	private readonly int _bufferSizeParam;

	public WriteBufferSizer(int bufferSizeParam)
	{
		_bufferSizeParam = bufferSizeParam;
	}

	public int GetOptimalBufferSize(string path)
	{
		int resultValue;
		// A positive parameter sets both bounds, so the drive type no longer matters (65536
		// returns 65536); zero or a negative value gives 1 byte on local drives and 2097152 bytes
		// on network drives.
		int lowerBuffSize = _bufferSizeParam <= 0 ? DefaultLowerBufferSize : _bufferSizeParam;
		int upperBuffSize = _bufferSizeParam <= 0 ? DefaultUpperBufferSize : _bufferSizeParam;
		try
		{
			var driveInfo = new DriveInfo(path);
			if (driveInfo.IsReady == false)
			{
				ArchiveLogs.InfoLogger.LogError(
											string.Format(
												"Can't determinate optimal write buffer size for drive {0}. Drive is not ready. Setup {1} bytes",
												path,
												lowerBuffSize));
				// Returns early, so the closing info line is not written for a drive that is not
				// ready.
				return lowerBuffSize;
			}

			resultValue = driveInfo.DriveType == DriveType.Network ? upperBuffSize : lowerBuffSize;
		}
		catch (System.Exception)
		{
			// Any failure, such as a path DriveInfo rejects, falls back to the lower size.
			ArchiveLogs.InfoLogger.LogError(string.Format("Error: can't determinate optimal write buffer size for drive {0}. Setup {1} bytes", path, lowerBuffSize));
			resultValue = lowerBuffSize;
		}

		ArchiveLogs.InfoLogger.LogInfo(string.Format("For drive {0} was determinated write buffer in {1} bytes", path, resultValue));
		return resultValue;
	}
}
