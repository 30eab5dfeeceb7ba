/*
 * Event data that exposes one received frame's buffer segment through the read-only Frame
 * property.
 */
using System;

public class SerialFrameEventArgs : EventArgs
{
    private readonly SerialBufferSegment data;

    public SerialBufferSegment Frame
    {
        get { return data; }
    }

    public SerialFrameEventArgs(SerialBufferSegment data)
    {
        this.data = data;
    }
}
