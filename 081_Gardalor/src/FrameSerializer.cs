using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Turns a frame for the multicast senders into the fragments that go on the wire: one fragment, the frame itself
/// (without the frames it depends on, which went out before it) in the raw frame layout the decoding server's
/// frames use (batch header, frame header, additional data, body). The client's FrameDeserializer reads it back.
/// </summary>
public class FrameSerializer
{
    private readonly RawFrameSerializer _serializer = new RawFrameSerializer(BytesMemoryManagerFactory.Create(16 * 1024 * 1024, 512 * 1024));

    public List<ReusableArray<byte>> Serialize(FrameRef frame)
    {
        var single = new FrameRef(frame.FrameWrapper, frame.SrcId);
        var data = new byte[_serializer.GetSerializationSize(single)];
        var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
        try
        {
            using (var bytes = new UnsafeBytes(handle.AddrOfPinnedObject(), data.Length))
                _serializer.SerializeTo(single, bytes);
        }
        finally
        {
            handle.Free();
        }
        return new List<ReusableArray<byte>> { new ReusableArray<byte>(data) };
    }
}
