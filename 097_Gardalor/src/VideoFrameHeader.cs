/*
 * Packed header for one video frame, holding source, timing, key-frame flag, encoding, dimensions,
 * rate, quality, bitrate, pixel format and dependency information. Like the other headers, it
 * starts with its own marshalled size. Two constructors fill the same fields, one from an
 * IVideoFrameInfo plus separate timing, rate, quality, pixel format and bitrate arguments, and one
 * entirely from explicit arguments.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
struct VideoFrameHeader : IBinaryStructure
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
    /// The byte layout follows this declaration order, not the order of assignments in the
    /// constructors, so reordering or inserting fields here changes the format and the stored size.
    /// </summary>
    public readonly Guid SourceId;
    public readonly DateTime TimeStamp;
    /// <summary>
    /// By default Marshal lays out a bool field as a four-byte value, and Marshal.SizeOf counts it
    /// that way in the stored size.
    /// </summary>
    public readonly bool IsKeyFrame;
    public readonly FrameEncodingFormats EncodingFormat;
    public readonly int Width;
    public readonly int Height;
    public readonly int FrameRate;
    public readonly int Quality;
    public readonly int Bitrate;
    public readonly DateTime ReceivedTime;
    public readonly McPixelFormats PixelFormat;
    public readonly int DependenciesCount;
    public readonly int Sequence;
    public readonly VideoRequiredTypes RequiredTypes;
    public readonly VideoRequiredTypes OptionalTypes;

    /// <summary>
    /// Source, key-frame flag, size, encoding and dependency data come from frameInfo, while both
    /// times are taken from the arguments.
    /// </summary>
    public VideoFrameHeader(IVideoFrameInfo frameInfo, DateTime timeStamp, DateTime receivedTime, int frameRate, int quality, McPixelFormats pixelFormat, int bitrate)
    {
        SerializableHeaderSize = Marshal.SizeOf(typeof(VideoFrameHeader));
        SourceId = frameInfo.SourceId;
        TimeStamp = timeStamp;
        IsKeyFrame = frameInfo.IsKeyFrame;
        Width = frameInfo.Width;
        Height = frameInfo.Height;
        FrameRate = frameRate;
        Quality = quality;
        Bitrate = bitrate;
        ReceivedTime = receivedTime;
        EncodingFormat = frameInfo.EncodingFormat;
        PixelFormat = pixelFormat;
        DependenciesCount = frameInfo.DependenciesCount;
        Sequence = frameInfo.Sequence;
        RequiredTypes = frameInfo.RequiredTypes;
        OptionalTypes = frameInfo.OptionalTypes;
    }

    public VideoFrameHeader(Guid sourceId, bool isKeyFrame, int width, int height, FrameEncodingFormats encodingFormat,
        int dependenciesCount, int sequence, VideoRequiredTypes requiredTypes, VideoRequiredTypes optionalTypes,
        DateTime timeStamp, DateTime receivedTime, int frameRate, int quality, McPixelFormats pixelFormat, int bitrate)
    {
        SerializableHeaderSize = Marshal.SizeOf(typeof(VideoFrameHeader));
        SourceId = sourceId;
        TimeStamp = timeStamp;
        IsKeyFrame = isKeyFrame;
        Width = width;
        Height = height;
        FrameRate = frameRate;
        Quality = quality;
        Bitrate = bitrate;
        ReceivedTime = receivedTime;
        EncodingFormat = encodingFormat;
        PixelFormat = pixelFormat;
        DependenciesCount = dependenciesCount;
        Sequence = sequence;
        RequiredTypes = requiredTypes;
        OptionalTypes = optionalTypes;
    }
}
