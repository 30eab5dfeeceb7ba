/*
 * Stands in for a multicast sub-stream that has no network source. Starting always succeeds and
 * stopping does nothing. The receive loop only keeps its thread alive until cancellation and never
 * delivers a frame.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using System.Threading;

//###########################################################################
public class MulticastFakeSubStream : SubStreamBase 
{
    //###########################################################################
    public MulticastFakeSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }


    #region Work callbacks
    //###########################################################################
    protected override bool StartReceiving()
    {
        return true;
    }

    //###########################################################################
    protected override void StopReceiving()
    {
        // do nothing
    }

    //###########################################################################
    protected override void ReceiveLoop(CancellationToken cancellationToken)
    {
        // Cancellation is checked once per 100 ms sleep, so stopping can lag by up to about that
        // long.
        while (!cancellationToken.IsCancellationRequested)
        {
            // thread persistence
            Thread.Sleep(100);
        }
    }
    #endregion

    //###########################################################################
    protected override string GetSourceAddress()
    {
        // Returned as the source address so that anything displaying it shows there is no real
        // connection.
        return "MulticastFakeSubstream has no real connection.";
    }
}
