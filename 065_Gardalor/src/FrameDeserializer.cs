using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor;
using Gardalor.Frames;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Reads back a frame received by multicast from its fragment, as the server's FrameSerializer writes it. A
/// dependent frame that follows the last one read in the same sequence is linked to it (PrevFrameId), as the
/// decoders expect.
/// </summary>
public class FrameDeserializer
{
    private FrameId _prevFrameId;

    public FrameRef Deserialize(List<ReusableArray<byte>> fragments)
    {
        var fragment = fragments.Single();
        using (var reader = new BinaryReader(new MemoryStream(fragment.Data, fragment.Offset, fragment.Length)))
        {
            var srcId = new Guid(reader.ReadBytes(16));
            var frame = RawFrameSerializer.CreateRawFrameFromFrameFormat((FrameEncodingFormats)reader.ReadInt32());
            var wrapper = RawFrameWrapper.CreateFromRawFrame(frame);
            wrapper.TimeStamp = DateTime.FromBinary(reader.ReadInt64());
            wrapper.ReceivedTime = DateTime.FromBinary(reader.ReadInt64());
            wrapper.Id.SeqId = new Guid(reader.ReadBytes(16));
            wrapper.Id.NumInSeq = reader.ReadInt64();
            wrapper.DependenciesCount = reader.ReadInt32();
            var additionalData = ReadBlock(reader);
            if (additionalData.Length != 0)
                wrapper.SetAdditionalData(additionalData);
            wrapper.UndecodedRefData = new ByteArrayReference(ReadBlock(reader));

            if (wrapper.DependenciesCount > 0 && _prevFrameId.SeqId == wrapper.Id.SeqId && _prevFrameId.NumInSeq + 1 == wrapper.Id.NumInSeq)
                wrapper.PrevFrameId = _prevFrameId;
            _prevFrameId = wrapper.Id;
            return new FrameRef(wrapper, srcId);
        }
    }

    private static byte[] ReadBlock(BinaryReader reader)
    {
        var length = reader.ReadInt32();
        if (length < 0 || length > reader.BaseStream.Length - reader.BaseStream.Position)
            throw new InvalidDataException("Кадр короче указанной в нём длины.");
        return reader.ReadBytes(length);
    }
}
