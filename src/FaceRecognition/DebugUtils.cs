/*
 * Reports whether debug mode and single-GPU mode are on by checking for flag files named by the
 * constants, resolved against the process's current directory.
 */
using System.IO;

namespace FaceRecognition
{
    public class DebugUtils
    {
        public const string DebugFileFlag = "FRDEBUG";
        public const string FaceKey3 = "y1";
        private const string SingleGpuFileFlag = "FRSINGLEGPU";

        /// <summary>
        /// Returns (false, empty) when the flag file is missing. Otherwise it returns (true, first
        /// line of the file) and creates that directory first. An empty flag file gives (true,
        /// null).
        /// </summary>
        public static System.Tuple<bool, string> GetDebugState()
        {
            if (!File.Exists(DebugFileFlag))
            {
                return new System.Tuple<bool, string>(false, string.Empty);
            }
            var lines = File.ReadAllLines(DebugFileFlag);
            var debugPath = lines.Length > 0 ? lines[0] : null;
            if (debugPath != null)
            {
                Directory.CreateDirectory(debugPath);
            }
            return new System.Tuple<bool, string>(true, debugPath);
        }

        public static bool IsSingleGpuMode()
        {
            return File.Exists(SingleGpuFileFlag);
        }
    }
}
