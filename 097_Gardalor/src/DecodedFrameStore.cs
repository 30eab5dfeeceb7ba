/*
 * Keeps only the most recent decoded frame for callers that poll or wait for it. OnFrameDecoded
 * replaces the stored frame with a fresh counted copy and signals an event. DecodeNext reads the
 * frame without waiting, and TakeWithTimeout blocks on the event until a frame arrives or the time
 * runs out. Dispose releases the stored frame and sets the event so that blocked waiters wake.
 */
using System;
using System.Threading;

internal class DecodedFrameStore : DisposeNotifier, IDisposable, FrameDecoder, IDecodedFrameListener
{
    #region Public & Private: Fields

    private readonly int _id;
    private readonly object _syncRoot = new object();
    #endregion

    #region Public: Methods
    public DecodedFrameStore(int index)
    {
        _id = index;
    }

    ~DecodedFrameStore()
    {
        try
        {
            Dispose();
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, "~Decoded SyncDistributor");
        }
    }

    public void OnFrameDecoded(Gardalor.DecodingSystem.DecodedFrameStatus status, IDecodedFrame frame)
    {
        // Statuses other than Decoded are ignored. The stored copy is disposed before it is
        // replaced, so the store holds at most one counted reference at a time.
        if (status == Gardalor.DecodingSystem.DecodedFrameStatus.Decoded)
            lock (_syncRoot)
            {
                if (_latestFrame != null)
                    ((IDisposable)_latestFrame).Dispose();
                _latestFrame = (IDecodedFrame)((Gardalor.IReferencedData)frame).CreateReferencedCopy();

                _frameAvailable.Set();
            }
    }

    /// <summary>
    /// With remove false the frame stays stored, so the store can still dispose it when the next
    /// frame arrives or on Dispose.
    /// </summary>
    public IDecodedFrame DecodeNext(bool remove = true)
    {
        lock (_syncRoot)
        {
            IDecodedFrame result = _latestFrame;
            if (remove)
                _latestFrame = null;
            return result;
        }
    }

    public IDecodedFrame TakeWithTimeout(int timeoutMs)
    {
        if (timeoutMs < 0)
            throw new ArgumentOutOfRangeException(nameof(timeoutMs));

        lock (_syncRoot)
        {
            if (_latestFrame != null)
            {
                IDecodedFrame result = _latestFrame;
                _latestFrame = null;
                return result;
            }

            // The reset happens under the lock after finding nothing, so a frame stored after this
            // point still sets the event before the wait starts.
            _frameAvailable.Reset();
        }

        if (_frameAvailable.WaitOne(timeoutMs))
        {
            lock (_syncRoot)
            {
                // The stored frame may already be gone when the wait ends, because another caller
                // took it or Dispose ran, so this can return null.
                IDecodedFrame result = _latestFrame;
                _latestFrame = null;
                return result;
            }
        }

        return null;
    }

    public override void Dispose()
    {
        lock (_syncRoot)
        {
            if (_latestFrame != null)
            {
                ((IDisposable)_latestFrame).Dispose();
                _latestFrame = null;
            }
            base.Dispose();

            _frameAvailable.Set();
            GC.SuppressFinalize(this);
        }
    }

    public int MaxConcurrentUsedDecodedFrame
    {
        get { return _id; }
    }

    #endregion

    #region Private: Fields

    private volatile IDecodedFrame _latestFrame;
    private readonly ManualResetEvent _frameAvailable = new ManualResetEvent(false);

    #endregion
}
