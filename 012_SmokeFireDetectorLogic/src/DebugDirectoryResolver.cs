/*
 * Checks once and caches the answer for the process: a FIREDEBUG file in the current working
 * directory turns debug output on, and its first line names a log folder, which is created.
 */
using System;
using System.IO;
using System.Linq;
using JetBrains.Annotations;

public class DebugDirectoryResolver
{
    private const string DebugFile = "FIREDEBUG";
    private static Tuple<bool, string>? _debug;
    
    [NotNull]
    public static Tuple<bool, string> GetDebugDirectory()
    {
        if (_debug is not null)
            return _debug;
        
        if (!File.Exists(DebugFile))
        {
            _debug = new Tuple<bool, string>(false, string.Empty);
            return _debug;
        }

        // An empty FIREDEBUG file gives a null first line, so the result is (true, null) and no
        // folder is created.
        var logPath = File.ReadAllLines(DebugFile).FirstOrDefault();
        
        if (logPath is not null)
            Directory.CreateDirectory(logPath);
        
        _debug = new Tuple<bool, string>(true, logPath!);
        return _debug;
    }
}
