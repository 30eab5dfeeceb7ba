/*
 * Packs a model path and its settings into a TimedRegion for native code, keeping the path's bytes
 * pinned while the object lives. Release frees that buffer.
 */
using Analysis.Bricks;
using System;
using System.Text;

public class NativeModel
{
    internal TimedRegion _params;
    private readonly PinnedBuffer _handler;
    public unsafe NativeModel(NativeOptionValue Source, float rockThreshold, float personThreshold, ClassificationPreset suggestedSource, string path)
    {
        // The trailing NUL terminates the UTF-8 string, because Data receives only the buffer's
        // address and no length.
        string tmp = path + '\0';
        byte[] Array = Encoding.UTF8.GetBytes(tmp);
        _handler = new PinnedBuffer(Array);
        _params = new TimedRegion
        {
            Element = Source,
            Start = rockThreshold,
            End = personThreshold,
            Count = (int)suggestedSource,
            Data = (byte*)(IntPtr)_handler.Address
        };
    }
    /// <summary>
    /// Disposes the buffer whose address is stored in _params.Data, so params taken from
    /// GetNativeParams must not be used afterward.
    /// </summary>
    public void Release()
    {
        _handler.Dispose();
    }

    public TimedRegion GetNativeParams()
    {
        return _params;
    }
}
