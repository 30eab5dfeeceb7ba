/*
 * Wraps a sound frame so that each wrapper owns one consumer count on it. The wrapper reads every
 * frame property straight from the wrapped frame. A copy adds a consumer before it wraps the same
 * frame, and Dispose gives that count back once. DisposeNotifier raises its Disposed event on the
 * first Dispose call only.
 */
using System;
using Gardalor;
using Gardalor.Sound;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;

class DisposeNotifier:IDisposable
{
    public event Action Disposed;
    public virtual void Dispose()
    {
        // The handler is copied to a local and the event is cleared before the call, so handlers
        // subscribed so far run once, and later Dispose calls find no handler.
        Action handler = Disposed;
        Disposed = null;
        if (handler != null)
            handler();
    }
}
public class SoundFrameReference: IDisposable, IDecodedFrame, DecodedSoundFrame, IReferencedData
{
    private SoundFrame sFrame;
    private volatile bool isDestructed = false;
    /// <summary>
    /// The constructor does not add a consumer, so the caller must already hold the count that this
    /// wrapper will release.
    /// </summary>
    public SoundFrameReference(SoundFrame sFrame)
    {
        if (sFrame == null)
            throw new ArgumentNullException("sFrame");
        this.sFrame = sFrame;
    }

    //IDisposable
    public void Dispose()
    {
        // The flag makes Dispose release its count at most once; after it runs, the frame field is
        // null and the frame properties can no longer be read.
        if (!isDestructed)
        {
            isDestructed = true;
            sFrame.DelConsumers(1);
            sFrame = null;
        }
    }

    public IDecodedFrame CreateTypedCopy()
    {
        return (IDecodedFrame)CreateReferencedCopy();
    }

    //IReferencedData
    public IReferencedData CreateReferencedCopy()
    {
        // The count is taken here, before the new wrapper is built, because that wrapper's Dispose
        // will release it.
        sFrame.AddConsumers(1);
        return new SoundFrameReference(sFrame);
    }

    #region DecodedSoundFrame Members

    public Guid SourceId
    {
        get { return sFrame.SourceId; }
    }

    public DateTime ReceivedTime
    {
        get { return sFrame.TimeStamp; }
    }

    public bool HasDependencies
    {
        get { return false; }
    }

    public Gardalor.FrameEncodingFormats EncodingFormat
    {
        get { return sFrame.EncodingFormat; }
    }

    public WaveFormat Format
    {
        get { return sFrame.Format; }
    }

    public int SamplesPerSecond
    {
        get {return sFrame.SamplesPerSecond;}
    }

    public int BitsPerSample
    {
        get { return sFrame.BitsPerSample; }
    }

    public int Channels
    {
        get { return sFrame.Channels; }
    }

    public int Bitrate
    {
        get { return sFrame.Bitrate; }
    }

    public byte[] Data
    {
        // Returns null when the decoded item is not a byte array.
        get { return sFrame.DecodedItem as byte[]; }
    }

    public double LengthMs()
    {
        return sFrame.LengthMs();
    }
    #endregion
}
