using System;
using System.Collections.Generic;
using System.IO;

namespace Gardalor
{
    /// <summary>
    /// The log manager the host hands to plug-ins: a default log, and named logs created and fetched by name.
    /// </summary>
    public interface IMcLogMgr
    {
        void LogInfo(string info);

        void LogError(string info);

        void LogDebug(string info);

        void LogException(Exception e, string info);

        void LogDebugException(Exception e, string info);

        void CreateLogger(string loggerName);

        void CreateLogger(string loggerName, string fileName);

        IMcLogger GetLogger(string loggerName);
    }

    /// <summary>
    /// Log manager writing each log to a file of its own in one folder (by default &lt;name&gt;.log); the
    /// manager's own Log* methods write to its default log.
    /// </summary>
    public sealed class McLogMgr : IMcLogMgr
    {
        private readonly string _directory;
        private readonly IMcLogger _default;
        private readonly Dictionary<string, IMcLogger> _loggers = new Dictionary<string, IMcLogger>();

        public McLogMgr(string directory, string defaultLoggerName)
        {
            _directory = directory;
            Directory.CreateDirectory(directory);
            CreateLogger(defaultLoggerName);
            _default = GetLogger(defaultLoggerName);
        }

        public void LogInfo(string info) => _default.LogInfo(info);

        public void LogError(string info) => _default.LogError(info);

        public void LogDebug(string info) => _default.LogDebug(info);

        public void LogException(Exception e, string info) => _default.LogException(e, info);

        public void LogDebugException(Exception e, string info) => _default.LogDebugException(e, info);

        public void CreateLogger(string loggerName)
        {
            CreateLogger(loggerName, loggerName + ".log");
        }

        /// <summary>A log already created under the name is kept as it is.</summary>
        public void CreateLogger(string loggerName, string fileName)
        {
            lock (_loggers)
            {
                if (!_loggers.ContainsKey(loggerName))
                    _loggers.Add(loggerName, new FileLogger(loggerName, Path.Combine(_directory, fileName)));
            }
        }

        /// <summary>A name no log was created under gets its own log (&lt;name&gt;.log) on first use.</summary>
        public IMcLogger GetLogger(string loggerName)
        {
            lock (_loggers)
            {
                IMcLogger logger;
                if (!_loggers.TryGetValue(loggerName, out logger))
                    _loggers.Add(loggerName, logger = new FileLogger(loggerName, Path.Combine(_directory, loggerName + ".log")));
                return logger;
            }
        }

        private sealed class FileLogger : IMcLogger
        {
            private static readonly object WriteLock = new object();
            private readonly string _path;

            public FileLogger(string name, string path)
            {
                Name = name;
                _path = path;
            }

            public string Name { get; }

            public void LogInfo(string info) => Write("INFO", info);

            public void LogError(string info) => Write("ERROR", info);

            public void LogDebug(string info) => Write("DEBUG", info);

            public void LogException(Exception e, string info) => Write("ERROR", info + Environment.NewLine + e);

            public void LogDebugException(Exception ex, string info) => Write("DEBUG", info + Environment.NewLine + ex);

            public void LogInfoException(Exception ex, string info) => Write("INFO", info + Environment.NewLine + ex);

            private void Write(string level, string text)
            {
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + text + Environment.NewLine;
                // One lock for every log of the process: two managers' logs of one name write one file, and an
                // append while another is open fails.
                lock (WriteLock)
                {
                    try
                    {
                        File.AppendAllText(_path, line);
                    }
                    catch (IOException)
                    {
                        // The file is held by a reader that shares no writing (the server's logs being packed for a
                        // client, GetLogsRequest): the line is lost, the caller's work goes on.
                    }
                }
            }
        }
    }
}
