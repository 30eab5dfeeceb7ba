/*
 * Runs a background rebalancing loop for a DxvaBalancer and hooks its update events so that
 * decoder limits follow the balancer's reported state. Start packs the balancer, the decoder
 * channel, the stream info, the delay and a new LoadEstimator into one BalanceLoopState, whose
 * methods serve as both the event handlers and the loop body. Before each update, the channel's
 * limits are set to the stream's capacity minus the estimated use. After each update, only the
 * estimate is refreshed. The loop has no exit condition and runs on the thread pool.
 */
using System;
using System.Threading.Tasks;
using QuabeTec.DecodingServer.ClientSide.Dxva;

internal class BalanceScheduler
{
    public static void Start(DxvaBalancer balancer,
        DecoderChannel decoderChannel,
        IVideoStreamInfo streamInfo,
        int delay)
    {
        // The estimator is keyed by the stream's Id. The event subscriptions are not removed
        // anywhere here, so loopState stays referenced by the balancer for as long as the balancer
        // is alive.
        var loopState = new BalanceLoopState { channel = balancer, budget = decoderChannel, state = streamInfo, delayMs = delay, estimator = new LoadEstimator(streamInfo.Id) };
        balancer.BeforeUpdate += loopState.OnLoadUpdated;
        balancer.AfterUpdate += loopState.OnChannelClosed;
        Task.Run(loopState.RunLoop);
    }
    private static async Task RunBalanceLoop(DxvaBalancer balancer, double delay)
    {
        while (true)
        {
            balancer.Rebalance();
            // The int delay is widened to double by RunLoop and truncated back to int here.
            // ConfigureAwait(false) means later iterations do not return to a captured context.
            await Task.Delay((int)delay).ConfigureAwait(false);
        }
    }
    private static void UpdateLimits(DxvaBalancer balancer, LoadEstimator estimator,
        DecoderChannel decoderChannel,
        IVideoStreamInfo streamInfo)
    {
        balancer.GetBalanceState(out var megapixels, out var channels);
        estimator.Estimate(megapixels, channels, out var usedMegapixels, out var usedChannels);
        decoderChannel.MaxDecodingMpsWhenGpuEnable = (streamInfo.ColorInfo.MegapixelsPerSecond - usedMegapixels) * 0.7;
        decoderChannel.MaxDecodingMps = (streamInfo.ColorInfo.MegapixelsPerSecond - usedMegapixels) * 0.9;
        // The channel limit is not scaled: it is the stream's channel count minus the channels the
        // estimator reports as used.
        decoderChannel.MaxDecodingChannels = streamInfo.ColorInfo.ChannelCount - usedChannels;
    }
    private static void UpdateEstimate(DxvaBalancer balancer, LoadEstimator estimator)
    {
        balancer.GetBalanceState(out var megapixels, out var channels);
        estimator.Estimate(megapixels, channels, out var usedMegapixels, out var usedChannels);
    }
    private sealed class BalanceLoopState
    {
        public DxvaBalancer channel;
        public LoadEstimator estimator;
        public DecoderChannel budget;
        public IVideoStreamInfo state;
        public int delayMs;
        internal void OnLoadUpdated()
        {
            BalanceScheduler.UpdateLimits(channel,
                estimator,
                budget,
                state);
        }
        internal void OnChannelClosed()
        {
            BalanceScheduler.UpdateEstimate(channel, estimator);
        }
        internal Task RunLoop()
        {
            return BalanceScheduler.RunBalanceLoop(channel, delayMs);
        }
    }
}
