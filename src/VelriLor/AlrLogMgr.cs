using System;
using System.Collections.Generic;
using System.IO;
using IxviRo.Common;

namespace VelriLor
{
    /// <summary>
    /// The decoder process's log manager: named loggers, each writing to Logs\&lt;name&gt;.log beside the
    /// program; LogException writes to the process's own "VelriLor" log.
    /// </summary>
    internal static class AlrLogMgr
    {
        private const string DefaultLoggerName = "VelriLor";
        private static readonly Dictionary<string, IMcLogger> Loggers = new Dictionary<string, IMcLogger>();

        public static void CreateLogger(string name)
        {
            lock (Loggers)
            {
                if (!Loggers.ContainsKey(name))
                    Loggers.Add(name, new FileLogger(name));
            }
        }

        public static IMcLogger GetLogger(string name)
        {
            lock (Loggers)
            {
                return Loggers[name];
            }
        }

        public static void LogException(Exception e, string info)
        {
            CreateLogger(DefaultLoggerName);
            GetLogger(DefaultLoggerName).LogException(e, info);
        }

        private class FileLogger : IMcLogger
        {
            private readonly string _path;

            public FileLogger(string name)
            {
                Name = name;
                _path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", name + ".log");
            }

            public string Name { get; private set; }

            public void LogInfo(string info) { Write("INFO", info); }
            public void LogError(string info) { Write("ERROR", info); }
            public void LogException(Exception e, string info) { Write("ERROR", info + Environment.NewLine + e); }
            public void LogDebug(string info) { Write("DEBUG", info); }
            public void LogDebugException(Exception ex, string info) { Write("DEBUG", info + Environment.NewLine + ex); }
            public void LogInfoException(Exception ex, string info) { Write("INFO", info + Environment.NewLine + ex); }

            private void Write(string level, string text)
            {
                lock (this)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_path));
                    File.AppendAllText(_path, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, text, Environment.NewLine));
                }
            }
        }
    }
}
