using System;
using System.IO;
using System.Linq;

namespace UpdaterCommon
{
    /// <summary>
    /// Лог апдейтера: строки с временем пишутся в файл в папке Logs рядом с апдейтером и в консоль.
    /// До Initialize пишем в общий Updater.log, после - в лог с именем по переданному параметру.
    /// </summary>
    public static class Logger
    {
        private static readonly object SyncRoot = new object();
        private static string _logFilePath = Path.Combine(LogFolder, "Updater.log");

        private static string LogFolder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs"); }
        }

        /// <summary>
        /// Переключает лог на файл, названный по имени (последней части пути) параметра.
        /// </summary>
        public static void Initialize(string name)
        {
            var lastPart = (name ?? string.Empty).Split('\\', '/').Last();
            var invalid = Path.GetInvalidFileNameChars();
            var fileName = new string(lastPart.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
            lock (SyncRoot)
            {
                _logFilePath = Path.Combine(LogFolder, string.Format("Updater{0}.log", fileName));
            }
        }

        public static void WriteToLog(string text)
        {
            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, text);
            lock (SyncRoot)
            {
                Console.WriteLine(line);
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_logFilePath));
                    File.AppendAllText(_logFilePath, line + Environment.NewLine);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Не удалось записать в лог {0}: {1}", _logFilePath, ex.Message);
                }
            }
        }

        public static void LogError(string text)
        {
            WriteToLog("ERROR: " + text);
        }

        public static void LogError(Exception exception, string text)
        {
            WriteToLog("ERROR: " + text + Environment.NewLine + exception);
        }
    }
}
