/*
 * Delivers frames from an IFrameReceiver that can be swapped while the sub-stream runs.
 * RequestSwitch stores a pending receiver under the lock and raises a flag. ReceiveLoop exits when
 * it sees the flag, and the next StartReceiving installs the pending receiver as current before
 * opening it. Derived classes supply PrepareSubStream, called for the current receiver on every
 * loop pass, and DisposeSubStream, called when opening fails.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.Config.CameraStreams;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using System.Threading;

/// <summary>
/// Абстрактный класс, который описывает работу сервиса доставки кадров из мультикаст потоков.
/// </summary>
public abstract class SwitchableSubStreamBase : SubStreamBase
{
    private readonly object _syncRoot = new object();

    /// <summary>
    /// Volatile so ReceiveLoop sees a request made on another thread without taking the lock on
    /// every pass.
    /// </summary>
    private volatile bool _switchRequested;

    private IFrameReceiver _currentReceiver;
    private IFrameReceiver _pendingReceiver;



    //###########################################################################
    protected SwitchableSubStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _switchRequested = false;
    }



    #region Work callbacks
    //###########################################################################
    /// <summary>
    /// Создает и запускает ридер.
    /// </summary>
    /// <returns>Флаг, указывающий, запустился ли успешно ридер.</returns>
    protected override bool StartReceiving()
    {
        lock (_syncRoot)
        {
            // The swap happens under the same lock RequestSwitch uses, so a pending receiver and
            // its flag are always taken together.
            if (_switchRequested)
            {
                _currentReceiver = _pendingReceiver;
                _pendingReceiver = null;
                _switchRequested = false;
            }
        }

        // If opening fails, the derived class disposes the current receiver and false is returned.
        bool res = _currentReceiver.TryOpen();
        if (!res)
        {
            DisposeSubStream(_currentReceiver);
        }

        return res;
    }

    //###########################################################################
    protected override void StopReceiving()
    {
        _currentReceiver.Close();
    }

    //###########################################################################
    protected override void ReceiveLoop(CancellationToken cancellationToken)
    {
        // Leaving the loop on a switch request lets the next StartReceiving call take over the
        // pending receiver.
        while (!cancellationToken.IsCancellationRequested && !_switchRequested)
        {
            RawFrameWrapper frame = _currentReceiver.ReceiveFrame();

            // Rechecked after ReceiveFrame, so a frame obtained after cancellation is dropped
            // unprocessed.
            if (cancellationToken.IsCancellationRequested)
            {
                break;
            }

            PrepareSubStream(_currentReceiver);

            if (frame == null)
            {
                // A null frame means nothing was available, and the short sleep keeps the loop
                // from spinning.
                Thread.Sleep(5);
            }
            else if (frame.IsVideoFrame())
            {
                ProcessVideoFrame((RawVideoFrame)frame.Frame);
            }
            else if (frame.IsSoundFrame())
            {
                ProcessSoundFrame((RawSoundFrame)frame.Frame);
            }
        }
    }
    #endregion

    //###########################################################################
    protected override string GetSourceAddress()
    {
        return _currentReceiver.GetSourceAddress();
    }

    //###########################################################################
    protected void RequestSwitch(IFrameReceiver receiver)
    {
        lock (_syncRoot)
        {
            _pendingReceiver = receiver;
            _switchRequested = true;
        }
    }


    //###########################################################################
    protected abstract void PrepareSubStream(IFrameReceiver receiver);

    //###########################################################################
    protected abstract void DisposeSubStream(IFrameReceiver receiver);
}
