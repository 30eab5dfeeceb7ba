/*
 * Process-wide registry of HLS workers keyed by session id. The static constructor starts a
 * repeating 5 s timer. Each tick raises every worker's inactivity counter and removes and disposes
 * the workers past the limit, while client requests reset the counter. Example: a worker that
 * receives no requests is removed on the 61st tick, about 305 s after its last request.
 */
using System;

using System.Collections.Concurrent;
using System.Linq;
using System.Timers;

using Gardalor;

using Gardalor.RealTimeFrameProviding;
using SymeZo.Utils;
using IArchiveFramesReceiverFabric = ArchiveFramesReceiverFabric;


namespace SymeZo.Hls
{
   static class HlsWorkersCache
    {
        private const int CacheCleanupIntervalMs = 5000;
        private const int MaxWorkerNoActivityIterations = 60;

        private static readonly ConcurrentDictionary<Guid, HlsWorker> HlsWorkersMap = new ConcurrentDictionary<Guid, HlsWorker>();

        private static readonly HlsLogger HlsLogger = new HlsLogger();

        static HlsWorkersCache()
        {
            HlsLogger.LogPrefix = "WorkersCache";
            // System.Timers raises Elapsed on the thread pool, so a slow tick can overlap the next
            // one.
            var tmr = new Timer(CacheCleanupIntervalMs) { AutoReset = true };
            tmr.Elapsed += TimerTick;
            tmr.Start();
        }

        /// <summary>
        /// The worker's thread is already running before the worker is registered.
        /// </summary>
        public static void CrateHlsWorker(IArchiveFramesReceiverFabric archiveFramesReceiverFabric, GatewayRtChannelProvider gatewayRtChannelProvider, HlsWorkerParameters hlsWorkerParameters, Guid sesion)
        {
            if (hlsWorkerParameters == null)
            {
                throw new HlsException("hlsWorkerParameters");
            }

            if (sesion == Guid.Empty)
            {
                throw new HlsException("HlsSesionId");
            }

            //Создаем воркер
            var hlsWorker = new HlsWorker(archiveFramesReceiverFabric, gatewayRtChannelProvider, hlsWorkerParameters, sesion);
            // A duplicate session id throws, and the worker that was just created is disposed.
            if (!HlsWorkersMap.TryAdd(hlsWorker.HlsSesionId, hlsWorker))
            {
                hlsWorker.Dispose();
                throw new HlsException("HlsWorkersMap.TryAdd");
            }
            
            HlsLogger.LogInfo("Hls Worker created for session {0}", sesion);
        }

        public static HlsWorker GetHlsWorker(Guid session)
        {
            HlsWorker hlsWorker;
            // Throws for unknown sessions and for sessions already removed as inactive.
            if (!HlsWorkersMap.TryGetValue(session, out hlsWorker))
            {
                throw new HlsException("Not found HLS Worker for session" + session.ToString("N"));

            }

            return hlsWorker;
        }
        
        private static void TimerTick(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            try
            {
                // ToList takes a snapshot, so removing entries during the loop is allowed.
                foreach (var hlsWorker in HlsWorkersMap.Values.ToList())
                {
                    HlsWorker tempHlsWorker;
                    // Counting happens before TryRemove, so it applies to every worker. TryRemove
                    // succeeds for only one caller, which keeps overlapping ticks from disposing a
                    // worker twice.
                    if (hlsWorker.IsNoActivity(MaxWorkerNoActivityIterations) && HlsWorkersMap.TryRemove(hlsWorker.HlsSesionId, out tempHlsWorker))
                    {
                        var hlsSesionId = tempHlsWorker.HlsSesionId;
                        HlsLogger.LogInfo("Dispose Hls Worker for session {0}", hlsSesionId);
                        tempHlsWorker.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed so later ticks keep running.
                SymeZo.Hls.HlsLogger.LogException(ex, "Error in Hls Cache");
            }
        }
      
    }
}
