using System.Collections.Generic;
using System.IO;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Turns a frame for the multicast senders into the fragments that go on the wire: one fragment holding the frame
/// itself (without the frames it depends on, which went out before it): its source id, coding, time stamps, place
/// in its sequence, number of dependencies, additional data and body, little-endian. The client's FrameDeserializer
/// reads it back.
/// </summary>
public class FrameSerializer
{
    public List<ReusableArray<byte>> Serialize(FrameRef frame)
    {
        var wrapper = frame.FrameWrapper;
        var additionalData = wrapper.GetAdditionalData() ?? new byte[0];
        var body = wrapper.UndecodedRefData;
        using (var stream = new MemoryStream(body.Length + additionalData.Length + 80))
        using (var writer = new BinaryWriter(stream))
        {
            writer.Write(frame.SrcId.ToByteArray());
            writer.Write((int)wrapper.EncodingFormat);
            writer.Write(wrapper.TimeStamp.ToBinary());
            writer.Write(wrapper.ReceivedTime.ToBinary());
            writer.Write(wrapper.Id.SeqId.ToByteArray());
            writer.Write(wrapper.Id.NumInSeq);
            writer.Write(wrapper.DependenciesCount);
            writer.Write(additionalData.Length);
            writer.Write(additionalData);
            writer.Write(body.Length);
            writer.Write(body.Buffer, body.Offset, body.Length);
            writer.Flush();
            return new List<ReusableArray<byte>> { new ReusableArray<byte>(stream.GetBuffer(), 0, (int)stream.Length) };
        }
    }
}
