/*
 * Runs one module's interactive archive search and writes results into the output queue it is
 * given. Each step it creates is a cross-camera tracking step, capped at
 * Constants.MaxSearchDuration.
 */
using System;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using CommonTools.DataQueue;

public class ChannelSearcher : IChannelSearcher
{
    public ChannelSearcher(Guid moduleId, DataQueue<DataWithReqId> outputDataQueue) : base(moduleId, outputDataQueue)
    {
    }

    protected override SearchStepBase CreateStep(InteractiveSearchParams pars, Guid reqId)
    {
        return new CrossCameraTrackingSearchStep(pars, reqId);
    }

    protected override double GetMaxSearchDuration()
    {
        return Constants.MaxSearchDuration;
    }
}
