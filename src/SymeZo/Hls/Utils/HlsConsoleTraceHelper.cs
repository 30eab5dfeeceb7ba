/*
 * Console tracing for HLS work that exists only in debug builds. Each tracing method carries
 * Conditional("DEBUG"), so other builds drop the calls along with their argument expressions. In
 * DEBUG builds each one also returns early unless the shared static flag is set. The constructor
 * writes that static flag, so the most recently built instance decides tracing for all instances
 * and for the static methods, and before any instance exists the flag is false.
 */
using System;
using System.Diagnostics;
using Gardalor;
using Gardalor.RealTimeFrameProviding.Statistics;
using Gardalor.Util;
using SymeZo.External;

namespace SymeZo.Hls.Utils
{
    internal class HlsConsoleTraceHelper
    {
        /// <summary>
        /// Formats a flag as YES or NO for the statistics line.
        /// </summary>
        protected class Converter
        {
            internal static string BooleanToStringYesNo(bool value)
            {
                return value ? "YES" : "NO";
            }
        }

        /// <summary>
        /// Флаг вывода сообщений в консоль
        /// </summary>
        private static volatile bool _allowTrace;

        /// <summary>
        /// Statistics kept per instance, over the times of calls made to FrameWrited on this
        /// instance.
        /// </summary>
        private readonly DateTimeFlowStatistics _timeFlowStatistics = new DateTimeFlowStatistics(5000, 5, 0);

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="allowTrace">Разрешение трассировки в консоль. Влияет только на отладочные сборки.</param>
        internal HlsConsoleTraceHelper(bool allowTrace = false)
        {
            _allowTrace = allowTrace;
        }

        /// <summary>
        /// Вывод в консоль fps архива.
        /// Условно-компилируемый метод.
        /// </summary>
        [Conditional("DEBUG")]
        internal void FrameWrited()
        {
            if (!_allowTrace)
            {
                return;
            }

            _timeFlowStatistics.Add(DateTime.Now);

            // Prints only when the statistics are actual for the 5000 argument; otherwise the
            // sample is just added.
            if (_timeFlowStatistics.IsStatisticsActual(5000))
            {
                double avg = _timeFlowStatistics.Avg;
                // Skips a zero average, which would print infinity; an average of 40 prints 25.
                if (avg > 0)
                {
                    Console.WriteLine("Arch fps{0}", 1000 / avg);
                }
            }
        }

        /// <summary>
        /// Состояние окончания архива.
        /// Условно-компилируемый метод.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void MediaSequenceCompleted()
        {
            // The static methods read the same flag that the last constructor set.
            if (!_allowTrace)
            {
                return;
            }

            Console.WriteLine("End of archive");
        }

        /// <summary>
        /// Вывод статистики в консоль.
        /// Условно-компилируемый метод.
        /// </summary>
        /// <param name="parameters">Параметры запроса</param>
        /// <param name="streamStatistics">Статистика потока видеокамеры</param>
        [Conditional("DEBUG")]
        internal static void ConsoleTraceStatistics(HlsWorkerParameters parameters, StreamStatistics streamStatistics)
        {
            if (!_allowTrace)
            {
                return;
            }

            double avgFramesIntervalMs;
            // Each Try call returns whether its value is reliable, and the value is printed either
            // way.
            bool sureAvgFramesIntervalMs = streamStatistics.TryGetAvgFramesIntervalMs(out avgFramesIntervalMs);

            double avgFramesBitrate;
            bool sureAvgFramesBitrate = streamStatistics.TryGetAvgFramesBitrate(out avgFramesBitrate);

            double avgGovIntervalMs;
            bool sureAvgGovIntervalMs = streamStatistics.TryGetAvgGovIntervalMs(out avgGovIntervalMs);

            double avgGovBitarate;
            bool sureAvgGovBitarate = streamStatistics.TryGetAvgGovBitrate(out avgGovBitarate);

            // Placeholders 5 to 8 print the reliability flags in front of the values 1 to 4 they
            // belong to.
            Console.WriteLine("Archive:{0} avgFramesIntervalMs:{5}:{1} avgFramesBitrate:{6}:{2} avgGovIntervalMs:{7}:{3} avgGovBitarate:{8}:{4} ",
                Converter.BooleanToStringYesNo(parameters.IsArchiveMode),
                avgFramesIntervalMs, avgFramesBitrate,
                avgGovIntervalMs, avgGovBitarate,
                sureAvgFramesIntervalMs,
                sureAvgFramesBitrate,
                sureAvgGovIntervalMs,
                sureAvgGovBitarate);
        }

        /// <summary>
        /// Вывод fps архива.
        /// </summary>
        /// <param name="parameters">Параметры запроса</param>
        /// <param name="avgFrameInterval">Интервал в миллисекундах</param>
        [Conditional("DEBUG")]
        internal static void ConsoleTraceFps(HlsWorkerParameters parameters, double avgFrameInterval)
        {
            if (!_allowTrace)
            {
                return;
            }

            // Produces the same YES/NO text as Converter, inline.
            Console.WriteLine("Archive:{0} avgFrameInterval {1}",
                parameters.IsArchiveMode ? "YES" : "NO",
                avgFrameInterval);
        }

        [Conditional("DEBUG")]
        internal static void ConsoleTrace(string endOfArchive)
        {
            if (!_allowTrace)
            {
                return;
            }

            // Prints whatever text is passed, unchanged.
            Console.WriteLine(endOfArchive);
        }
    }
}
