/*
 * Carries one frame payload and its elapsed-time timestamp to FrameReceived handlers, with both
 * fixed at construction by private setters; FrameReader2 disposes the payload once handlers
 * return.
 */
using System;

public class FrameReceivedEventArgs3 : EventArgs
{
    private Gardalor.IReferencedBytes _frame;
    private TimeSpan _timestamp;

    public Gardalor.IReferencedBytes Frame
    {
        get { return _frame; }
        private set { _frame = value; }
    }

    public TimeSpan Timestamp
    {
        get { return _timestamp; }
        private set { _timestamp = value; }
    }

    public FrameReceivedEventArgs3(Gardalor.IReferencedBytes frame, TimeSpan timestamp)
    {
        Frame = frame;
        Timestamp = timestamp;
    }
}
