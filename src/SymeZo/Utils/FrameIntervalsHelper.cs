/*
 * Works out a frames-per-second figure for a channel stream. It asks the server for channel
 * statistics and converts the average interval into fps. When that fails it falls back to 30 fps,
 * and in archive mode it scales the result by the archive speed.
 */
using System;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding.Statistics;
using SymeZo.Hls;

namespace SymeZo.Utils
{
    /// <summary>
    /// Вспомогательный класс для получения средних интервалов кадров. 
    /// При невозможности получения этих данных получает средний интервал как 1 / 30.
    /// </summary>
    internal class FrameIntervalsHelper
    {
        /// <summary>
        /// For example, a 40 ms interval gives 1000/40 = 25 fps, and in archive mode at speed 1.5
        /// that becomes ceil(37.5) = 38. A failed lookup or a non-positive interval keeps 30, which
        /// at speed 2 becomes 60.
        /// </summary>
        public static double GetAvgFrameInterval(GetFrameIntervalParameters parameters)
        {
            var avgFps = 30d;
            double avgFrameIntervalMs;

            if (TryGetAvgFrameIntervalMs(parameters, out avgFrameIntervalMs))
            {
                avgFps = avgFrameIntervalMs <= 0 ? avgFps : 1000d / avgFrameIntervalMs;
            }

            if (parameters.IsArchiveMode)
            {
                avgFps = Math.Ceiling(parameters.ArchiveSpeed * avgFps);
            }

            return avgFps;
        }

        private static bool TryGetAvgFrameIntervalMs(GetFrameIntervalParameters parameters, out double avgFrameIntervalMs)
        {
            avgFrameIntervalMs = 0;

            try
            {
                GatewayServerBuilder builder;
                // The builder is only checked for existence. The exception thrown here is caught
                // below, logged, and ends in false.
                if (!GatewayServerBuilder.TryGatewayServerBuilder(out builder))
                {
                    throw new GardalorException("null reference gateway server builder, get frame interval");
                }

                // Waits up to 15 seconds for the statistics reply.
                var request = new ChannelStatisticsRequest(string.Empty, parameters.ChannelId, parameters.User.GetAuthInfo())
                { TimeoutMs = 15000 };
                using (var factory = new GardalorCoreServerRequestSender(request))
                {
                    if(factory.Send() is ChannelStatistics channelStatistics &&
                        channelStatistics.TryGetStreamStatistics(parameters.StreamType, out StreamStatistics streamStatistics))
                    {
                        // Archive playback at speed 2 or higher, or running backwards, uses the
                        // average GOV interval instead of the frame interval.
                        return parameters.IsArchiveMode && (parameters.ArchiveSpeed >= 2 || !parameters.ArchiveIsForward) ?
                            streamStatistics.TryGetAvgGovIntervalMs(out avgFrameIntervalMs) :
                            streamStatistics.TryGetAvgFramesIntervalMs(out avgFrameIntervalMs);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as false, which leaves the 30 fps default
                // in place.
                Logger.GetAppLogger().LogCriticalError(ex, "channel avg frame interval statistics from server");
            }

            return false;
        }
    }
}
