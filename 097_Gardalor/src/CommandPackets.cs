using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using QuabeTec.DecodingServer.Common.Serializing.Commands;
using QuabeTec.PlatformInvoke;

// The structures that follow a command's CommandHeader, and a result's CommandPacket, in the decoding server's shared
// memory. Each begins with the size it was written with (IBinaryStructure), so a reader of another version skips or
// zero-fills what it does not know (BackwardCompatibilityStructureDeserializer). Their layouts are those of the same
// packets in PxIw4s2mknKSW5aqWHe8jhY.cs (DecodingRequestPacket there is StartDecodingPacket), which cannot come into
// the build yet; once it does, this file goes.

/// <summary>
/// Header of a command's result: the command it answers (its type and request id).
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
struct CommandPacket : IBinaryStructure
{
    int size;
    int IBinaryStructure.Size { get => size; set => size = value; }

    public readonly Guid SubscriberId;
    public readonly CommandType Command;

    public CommandPacket(Guid commandId, CommandType command)
    {
        size = Marshal.SizeOf(typeof(CommandPacket));
        SubscriberId = commandId;
        Command = command;
    }
}

/// <summary>
/// An attach command: the channel's stream to decode and the subscriber's decoding parameters.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
struct DecodingRequestPacket : IBinaryStructure
{
    int size;
    int IBinaryStructure.Size { get => size; set => size = value; }

    public ChannelStreamTypes ChannelStreamType;
    public Guid ChannelId;
    public Guid DecoderId;
    public int Position;
    public double DecodingFps;
    public bool DecodingFpsLimitOnlyForMjpeg;
    public bool ForceUseAltVideoDecoder;
    public int ScaledWidth;
    public int ScaledHeight;
    public IppScaleQuality ScalingQuality;
    public McPixelFormats PixelFormat;
    public RotationModes RotationMode;
    public bool UseIpp;
    public bool IsUseIpp61H264;
    public IppDeinterlacingMethod IppDeinterlacingMethod;

    public DecodingRequestPacket(DecodingChannel channel)
    {
        var subscriber = channel.DecodingSubscriber;
        var parameters = subscriber.SubscriberParams;
        var info = parameters.AdditionalDecodingInfo;
        size = Marshal.SizeOf(typeof(DecodingRequestPacket));
        ChannelStreamType = channel.StreamType;
        ChannelId = channel.ChannelId;
        RotationMode = channel.RotationMode;
        DecoderId = subscriber.SubscriberId;
        Position = parameters.MaxConcurrentUsedDecodedFrame;
        DecodingFps = parameters.DecodingFps;
        DecodingFpsLimitOnlyForMjpeg = parameters.DecodingFpsLimitOnlyForMjpeg;
        ForceUseAltVideoDecoder = parameters.ForceUseAltVideoDecoder;
        // Without the channel's own settings the three fields go as false, false and the first method.
        UseIpp = info != null && info.IsUseFFmpegMpeg4;
        IsUseIpp61H264 = info != null && info.IsUseIpp61H264;
        IppDeinterlacingMethod = info != null ? info.IppDeinterlacingMethod : default(IppDeinterlacingMethod);
        ScaledWidth = parameters.PostDecodingParameters.ScaledWidth;
        ScaledHeight = parameters.PostDecodingParameters.ScaledHeight;
        ScalingQuality = parameters.PostDecodingParameters.ScalingQuality;
        PixelFormat = parameters.PostDecodingParameters.PixelFormat;
    }
}

/// <summary>
/// A remove command: the channel's stream and the subscriber to take off it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
struct ChannelStreamPacket : IBinaryStructure
{
    int size;
    int IBinaryStructure.Size { get => size; set => size = value; }

    public readonly ChannelStreamTypes ChannelStreamType;
    public readonly Guid ChannelId;
    public readonly Guid ProviderId;

    public ChannelStreamPacket(ChannelStreamTypes channelStreamType, Guid channelId, Guid subscriberId)
    {
        size = Marshal.SizeOf(typeof(ChannelStreamPacket));
        ChannelStreamType = channelStreamType;
        ChannelId = channelId;
        ProviderId = subscriberId;
    }
}

/// <summary>
/// An attach command's result: the raw frames' source the client writes to (empty where the server takes the
/// channel's frames itself), the subscriber whose decoded frames the client reads, and its buffer size.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
struct SubscriberPacket : IBinaryStructure
{
    int size;
    int IBinaryStructure.Size { get => size; set => size = value; }

    public readonly Guid SourceId;
    public readonly Guid SubscriberId;
    public readonly int Flags;

    public SubscriberPacket(Guid sourceId, Guid subscriberId, int flags)
    {
        size = Marshal.SizeOf(typeof(SubscriberPacket));
        SourceId = sourceId;
        SubscriberId = subscriberId;
        Flags = flags;
    }
}

/// <summary>
/// A remove command's result: the subscriber taken off (empty where the channel was not found).
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
struct IdPacket : IBinaryStructure
{
    int size;
    int IBinaryStructure.Size { get => size; set => size = value; }

    public readonly Guid SubscriberId;

    public IdPacket(Guid subscriberId)
    {
        size = Marshal.SizeOf(typeof(IdPacket));
        SubscriberId = subscriberId;
    }
}
