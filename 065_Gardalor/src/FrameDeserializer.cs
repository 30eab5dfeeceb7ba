using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Reads back a frame received by multicast from its fragment (as the server's FrameSerializer writes it: the
/// decoding server's raw frame layout).
/// </summary>
public class FrameDeserializer
{
    private readonly RawFrameSerializer _serializer = new RawFrameSerializer(BytesMemoryManagerFactory.Create(16 * 1024 * 1024, 512 * 1024));

    public FrameRef Deserialize(List<ReusableArray<byte>> fragments)
    {
        var fragment = fragments.Single();
        var handle = GCHandle.Alloc(fragment.Data, GCHandleType.Pinned);
        try
        {
            using (var bytes = new UnsafeBytes(handle.AddrOfPinnedObject() + fragment.Offset, fragment.Length))
                return _serializer.Deserialize(bytes);
        }
        finally
        {
            handle.Free();
        }
    }
}
