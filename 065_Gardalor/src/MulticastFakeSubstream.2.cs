/*
 * A stream provider with no transport: it always reports ready, does nothing on opening, and
 * returns a fixed description instead of an address.
 */
using Gardalor.RealTimeFrameProviding;

public class MulticastFakeSubstream : StreamProviderBase
{
    public MulticastFakeSubstream(ConnectionParameters conParams, SubStreamParameters subParams)
        :base( conParams, subParams)
    {
    }
    protected override bool IsSubstreamReady()
    {
        return true;
    }
    protected override void OnProvidingOpening()
    {
    }
    /// <summary>
    /// Never returns; it only sleeps in 100 ms steps, so it ties up whatever thread runs the
    /// receive loop.
    /// </summary>
    protected override void RunReceiveLoop()
    {
        while (true)
        {
            System.Threading.Thread.Sleep(100);
        }
    }
    protected override string GetProvidingDeviceAddress()
    {
        return "MulticastFakeSubstream has no real connection.";
    }
}
