/*
 * Wires a decoding session to a timing policy and keeps it rebalancing. On each load change it
 * reads the session's load, passes it through one estimator per stream, and rewrites the policy's
 * MPS limits and channel cap from the stream format minus the reserved amounts. A load report only
 * updates that same estimator. A background loop calls Rebalance at a fixed interval and never
 * exits.
 */
using System;
using System.Threading.Tasks;

internal class BalanceScheduler
{
    public static void StartBalancing(CachedDecodingService session, DecodingTimingPolicy policy, IMediaStreamInfo streamInfo, int intervalMs)
    {
        var estimator = new LoadEstimator(streamInfo.Id);

        session.LoadChanged += () =>
        {
            UpdatePolicy(
                session,
                estimator,
                policy,
                streamInfo);
        };

        session.LoadReported += () => { RefreshEstimate(session, estimator); };

        // Not awaited, so StartBalancing returns at once while the loop runs on the thread pool.
        Task.Run(async () => { await RunLoopAsync(session, intervalMs); });
    }

    private static async Task RunLoopAsync(CachedDecodingService session, double intervalMs)
    {
        while (true)
        {
            session.Rebalance();

            // The cast truncates any fraction. ConfigureAwait(false) lets the loop resume on any
            // thread.
            await Task.Delay((int)intervalMs).ConfigureAwait(false);
        }
    }

    private static void UpdatePolicy(
        CachedDecodingService session,
        LoadEstimator estimator,
        DecodingTimingPolicy policy,
        IMediaStreamInfo streamInfo)
    {
        double load;
        int channels;

        session.GetLoad(out load, out channels);

        estimator.Update(
            load,
            channels,
            out double reservedMps,
            out int reservedChannels);

        // Lower limit is 70% and upper 90% of the remaining budget; for example, DelayMs 100 minus
        // reservedMps 20 gives 56 and 72.
        policy.LowerMpsLimit = (streamInfo.Format.DelayMs - reservedMps) * 0.7;
        policy.UpperMpsLimit = (streamInfo.Format.DelayMs - reservedMps) * 0.9;
        // For example, 8 active channels with 3 reserved allows 5.
        policy.MaxDecodingChannels = streamInfo.Format.ActiveChannels - reservedChannels;
    }

    private static void RefreshEstimate(CachedDecodingService session, LoadEstimator estimator)
    {
        // The estimator outputs are discarded here, and the policy is left unchanged.
        session.GetLoad(out double load, out int channels);

        estimator.Update(
            load,
            channels,
            out double reservedMps,
            out int reservedChannels);
    }
}
