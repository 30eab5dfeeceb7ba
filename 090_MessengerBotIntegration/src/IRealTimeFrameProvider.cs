/*
 * Service contract that raises EventReceived with CoreEvent values and is controlled through Start
 * and Stop.
 */
using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

internal interface IRealTimeFrameProvider : IService
{
    event Action<CoreEvent> EventReceived;

    void Start();

    void Stop();
}
