/*
 * Reads debug switches from marker files in the current directory: the first line of TRDEBUG names
 * a debug directory to create, and the mere presence of TRSINGLEGPU turns on single-GPU mode.
 */
using System.IO;

public class DebugSettings
{
	const string DebugFileName = "TRDEBUG";

	const string SingleGpuFileName = "TRSINGLEGPU";

	public static System.Tuple<bool, string> TryGetDebugDirectory()
	{
		if (!File.Exists(DebugFileName))
			return new System.Tuple<bool, string>(false, string.Empty);

		var pathStrings = File.ReadAllLines(DebugFileName);
		// An empty TRDEBUG file still returns true, paired with a null path.
		var path = pathStrings.Length > 0 ? pathStrings[0] : null;
		if (path != null)
			Directory.CreateDirectory(path);

		return new System.Tuple<bool, string>(true, path);
	}

	public static bool IsSingleGpuMode()
	{
		return File.Exists(SingleGpuFileName);
	}
}
