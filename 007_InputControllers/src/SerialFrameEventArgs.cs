using System;

/// <summary>
/// Carries one frame as a segment of the shared receive buffer, not a copy.
/// </summary>
public class SerialFrameEventArgs : EventArgs
{
    private readonly BufferSegment data;

    public BufferSegment Frame
    {
        get { return data; }
    }

    public SerialFrameEventArgs(BufferSegment data)
    {
        this.data = data;
    }
}
