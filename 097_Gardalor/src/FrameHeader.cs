/*
 * Two packed header layouts for a batch of raw frames. FrameBatchHeader opens the batch with the
 * frame count and source id, and RawFrameSerializer then writes, for each frame, a RawFrameHeader
 * followed by the additional data and body whose lengths it records. Both headers begin with their
 * own marshalled size, written by their constructors.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
struct FrameBatchHeader : IBinaryStructure
{
    int serializableHeaderSize;
    public int SerializableHeaderSize
    {
        get => serializableHeaderSize;
        set => serializableHeaderSize = value;
    }
    // The size the deserializer reads and resets is this same first field.
    int IBinaryStructure.Size { get => serializableHeaderSize; set => serializableHeaderSize = value; }

    /// <summary>
    /// Checked on read against the bytes left after the batch header, so a negative count or one
    /// above that number is rejected.
    /// </summary>
    public readonly int FrameCount;
    public readonly Guid SourceId;

    public FrameBatchHeader(int frameCount, Guid sourceId)
    {
        SerializableHeaderSize = Marshal.SizeOf(typeof(FrameBatchHeader));
        FrameCount = frameCount;
        SourceId = sourceId;
    }
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
struct RawFrameHeader : IBinaryStructure
{
    int serializableHeaderSize;
    public int SerializableHeaderSize
    {
        get => serializableHeaderSize;
        set => serializableHeaderSize = value;
    }
    // The size the deserializer reads and resets is this same first field.
    int IBinaryStructure.Size { get => serializableHeaderSize; set => serializableHeaderSize = value; }

    public readonly DateTime TimeStamp;
    public readonly DateTime ReceivedTime;
    public readonly Guid SeqId;
    public readonly long NumInSeq;
    public readonly int DependenciesCount;

    /// <summary>
    /// Chooses which frame class the reader creates; a value with no case in
    /// RawFrameSerializer.CreateRawFrameFromFrameFormat makes deserialization throw.
    /// </summary>
    public readonly FrameEncodingFormats EncodingFormat;
    public readonly int AdditionalDataSize;
    public readonly int UndecodedDataSize;

    /// <summary>
    /// The caller passes additionalDataSize, which is zero when the frame has no additional data,
    /// while the body length is taken from the wrapper's undecoded buffer.
    /// </summary>
    public RawFrameHeader(RawFrameWrapper rawFrameWrapper, int additionalDataSize)
    {
        SerializableHeaderSize = Marshal.SizeOf(typeof(RawFrameHeader));
        TimeStamp = rawFrameWrapper.TimeStamp;
        ReceivedTime = rawFrameWrapper.ReceivedTime;
        SeqId = rawFrameWrapper.Id.SeqId;
        NumInSeq = rawFrameWrapper.Id.NumInSeq;
        DependenciesCount = rawFrameWrapper.DependenciesCount;

        EncodingFormat = rawFrameWrapper.EncodingFormat;
        AdditionalDataSize = additionalDataSize;
        UndecodedDataSize = rawFrameWrapper.UndecodedRefData.Length;
    }
}
