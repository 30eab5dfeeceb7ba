/*
 * Connects an ArchiveFramesPlayer to the FramesReceiverBase pipeline. The constructor creates the
 * player and subscribes to its FrameReceived event. The worker function passes the thread's
 * receiver parameters to the player's Start, and each frame the player raises is pushed into the
 * base class's frame distributor. Stop shuts the player down and unsubscribes before stopping the
 * base.
 */
using System.Threading;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.Config;

internal class ArchiveFramesReceiver2 : FramesReceiverBase
{
    #region Поля и конструкторы.

    private readonly ArchiveFramesPlayer _framesPlayer;

    public ArchiveFramesReceiver2(IArchiveIntervalsStorage intervalsStorage,
        IFramesReceiverFactory framesReceiverFabric, ArchiveFramesReceiverParams receiverParams,
        FrameCallbackBase framesDistributor, int maxBufferedVideoFrames, User user = null,
        ServerUrls forceServerUrls = null) :
            base(receiverParams, framesDistributor, maxBufferedVideoFrames)
    {
        _framesPlayer = new ArchiveFramesPlayer(framesReceiverFabric, intervalsStorage,
            user, forceServerUrls, maxBufferedVideoFrames);
        _framesPlayer.FrameReceived += OnFrameReceived;
    }

    #endregion

    public override void Stop()
    {
        _framesPlayer.Stop();
        _framesPlayer.FrameReceived -= OnFrameReceived;
        base.Stop();
    }

    #region Закрытые методы

    protected override void ArchiveDownloadFramesWorkFunc(Gardalor.Util.ThreadArgs threadArgs)
    {
        var agg = (ArchiveFramesReceiverParams) threadArgs.Parameter;
        _framesPlayer.Start(agg);
    }

    /// <summary>
    /// Runs on the player's calling thread and holds it, checking every 10 ms, until the
    /// distributor can take a frame or is stopped. Frames are therefore held back rather than
    /// dropped. The second stopped check keeps a frame from being added when Stop arrived during
    /// the wait.
    /// </summary>
    private void OnFrameReceived(FrameBatchMessage frame)
    {
        while (!FrameDistributorField.IsStopped() &&
               !FrameDistributorField.CanAddFrame())
        {
            Thread.Sleep(10);
        }
        if (!FrameDistributorField.IsStopped())
        {
            FrameDistributorField.AddFrame(frame);
        }
    }

    #endregion
}
