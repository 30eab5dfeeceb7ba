using System;

public class FrameCallbackEntry
{
    public Action<byte[]> FrameCallback;
    public string Tag;

    public FrameCallbackEntry(Action<byte[]> callback, string tag)
    {
        FrameCallback = callback;
        Tag = tag;
    }
}
