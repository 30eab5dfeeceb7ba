/*
 * Reports whether debug mode is on, judged by whether a FIREDEBUG file exists in the working
 * directory, and which directory that file's first line names, creating that directory. The first
 * answer is cached for all later calls.
 */
using System;
using System.IO;

public class DebugModeConfig
{    
    private const string DebugFileName = "FIREDEBUG"; // Файл конфигурации отладки

    private static Tuple<bool, string> _cachedResult;

    public static Tuple<bool, string> ResolveDebugDirectory()
    {
        if (_cachedResult != null)
        {
            return _cachedResult;
        }

        if (!File.Exists(DebugFileName))
        {
            _cachedResult = new Tuple<bool, string>(false, string.Empty);
            return _cachedResult;
        }

        var lines = File.ReadAllLines(DebugFileName);
        var rootPath = lines.Length > 0
            ? lines[0]
            : null;

        if (!string.IsNullOrWhiteSpace(rootPath))
        {
            Directory.CreateDirectory(rootPath);
        }

        // An empty file still gives true, with a null path.
        _cachedResult = new Tuple<bool, string>(true, rootPath);
        return _cachedResult;
    }
}
