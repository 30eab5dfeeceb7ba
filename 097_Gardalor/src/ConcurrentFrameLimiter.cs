/*
 * Forwards decoded-frame notifications to whatever handlers are registered, keeping the handler
 * list behind one lock. Handlers are added and removed through explicit methods. OnFrameDecoded
 * reads the current list under the lock and invokes it outside, and Dispose empties the list so
 * later notifications reach no one.
 */
using System;

internal class ConcurrentFrameLimiter : DisposeNotifier, IDisposable, DecodedAsyncDistributor, IDecodedFrameListener
{
    #region Public & Private: Fields

    private readonly int _index;
    private readonly object _syncRoot = new object();

    #endregion

    #region Public: Methods

    public ConcurrentFrameLimiter(int index)
    {
        _index = index;
    }

    /// <summary>
    /// Runs Dispose on the finalizer thread and logs any exception instead of letting it escape the
    /// finalizer.
    /// </summary>
    ~ConcurrentFrameLimiter()
    {
        try
        {
            Dispose();
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, "~DecodedAsyncDistributor");
        }
    }

    public void OnFrameDecoded(Gardalor.DecodingSystem.DecodedFrameStatus status, IDecodedFrame frame)
    {
        Action<Gardalor.DecodingSystem.DecodedFrameStatus, IDecodedFrame> handler;
        lock (_syncRoot)
        {
            handler = _frameDecoded;
        }

        // The delegate is read under the lock but invoked after the lock is released, so a handler
        // that adds or removes handlers cannot deadlock and slow handlers do not block
        // registration.
        handler?.Invoke(status, frame);
    }

    public override void Dispose()
    {
        lock (_syncRoot)
        {
            _frameDecoded = null;

            base.Dispose();
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Returns the index given to the constructor.
    /// </summary>
    public int MaxConcurrentUsedDecodedFrame
    {
        get { return _index; }
    }

    #endregion

    #region Private: Fields

    private event Action<Gardalor.DecodingSystem.DecodedFrameStatus, IDecodedFrame> _frameDecoded;

    public void AddFrameDecodedHandler(Action<Gardalor.DecodingSystem.DecodedFrameStatus, IDecodedFrame> handler)
    {
        lock (_syncRoot)
        {
            _frameDecoded += handler;
        }
    }

    public void RemoveFrameDecodedHandler(Action<Gardalor.DecodingSystem.DecodedFrameStatus, IDecodedFrame> handler)
    {
        lock (_syncRoot)
        {
            _frameDecoded -= handler;
        }
    }

    #endregion
}
