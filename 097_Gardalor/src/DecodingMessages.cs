/*
 * Defines fixed-layout message structs that are copied as raw bytes, and each one records its own
 * marshaled length. Every struct uses sequential layout with Pack = 1, so its fields sit back to
 * back in declaration order with no padding. Each constructor first stores Marshal.SizeOf of its
 * own type in Size and then fills the readonly fields from its arguments.
 * DecodingParametersMessage is the only one built from a richer object: it flattens an
 * IDecodingRequest and its subscriber settings into plain values.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Config;
using Gardalor.DecodingProviding;
using Gardalor.IpDevices;
using QuabeTec.PlatformInvoke;
using QuabeTec.DecodingServer.Common.Serializing.Commands;

/// <summary>
/// Field order is the byte order: the Size backing field comes first, then StreamIndex, then
/// SubscriberId, giving 4 + 4 + 16 = 24 bytes with no padding; reordering fields or changing Pack
/// changes this layout.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct SessionHeader : ISerializableMessage {
    public int Size { get; set; }
    public readonly int StreamIndex;
    public readonly Guid SubscriberId;

    /// <summary>
    /// The this() call zero-fills the struct first, which lets the auto-property Size be assigned
    /// inside the constructor before the readonly fields are set.
    /// </summary>
    public SessionHeader(int streamIndex, Guid subscriberId) : this() {
        Size = Marshal.SizeOf<SessionHeader>();
        StreamIndex = streamIndex;
        SubscriberId = subscriberId;
    }
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct CommandMessage : ISerializableMessage {
    public int Size { get; set; }
    public readonly Guid ClientId;
    public readonly Guid TargetId;
    public readonly CommandType Command;

    public CommandMessage(Guid clientId, Guid targetId, CommandType command) : this() {
        Size = Marshal.SizeOf<CommandMessage>();
        ClientId = clientId;
        TargetId = targetId;
        Command = command;
    }
}

/// <summary>
/// Marshal.SizeOf measures the marshaled size, in which each bool takes four bytes by default, so
/// the Size stored here can differ from the managed size of the struct.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct DecodingParametersMessage : ISerializableMessage {
    public int Size { get; set; }
    public readonly ChannelStreamTypes StreamType;
    public readonly Guid ChannelId;
    public readonly Guid SubscriberId;
    public readonly int MaxConcurrentUsedFrames;
    public readonly double DecodingFps;
    public readonly bool DecodingFpsLimitOnlyForMjpeg;
    public readonly bool ForceUseAltVideoDecoder;
    public readonly int ScaledWidth;
    public readonly int ScaledHeight;
    public readonly IppScaleQuality ScalingQuality;
    public readonly McPixelFormats PixelFormat;
    public readonly RotationModes RotationMode;
    public readonly bool UseFFmpegMpeg4;
    public readonly bool UseIpp61H264;
    public readonly IppDeinterlacingMethod DeinterlacingMethod;

    /// <summary>
    /// request.Subscriber, its Settings and PostDecodingParameters are read without null checks, so
    /// all of them must be set; only AdditionalDecodingInfo may be null. The assignments run in a
    /// different order from the field declarations, which is harmless because the byte layout
    /// follows the declarations.
    /// </summary>
    public DecodingParametersMessage(IDecodingRequest request) : this() {
        Size = Marshal.SizeOf<DecodingParametersMessage>();
        StreamType = request.StreamType;
        ChannelId = request.ChannelId;
        SubscriberId = request.Subscriber.SubscriberId;
        MaxConcurrentUsedFrames = request.Subscriber.Settings.MaxConcurrentUsedDecodedFrame;
        DecodingFps = request.Subscriber.Settings.DecodingFps;
        DecodingFpsLimitOnlyForMjpeg = request.Subscriber.Settings.DecodingFpsLimitOnlyForMjpeg;
        ForceUseAltVideoDecoder = request.Subscriber.Settings.ForceUseAltVideoDecoder;
        ScaledWidth = request.Subscriber.Settings.PostDecodingParameters.ScaledWidth;
        ScaledHeight = request.Subscriber.Settings.PostDecodingParameters.ScaledHeight;
        PixelFormat = request.Subscriber.Settings.PostDecodingParameters.PixelFormat;
        ScalingQuality = request.Subscriber.Settings.PostDecodingParameters.ScalingQuality;
        RotationMode = request.RotationMode;

        // With no additional info, both decoder-choice flags stay false and the deinterlacing
        // method takes the enum's zero value.
        AdditionalDecodingInfo additionalDecodingInfo = request.Subscriber.Settings.AdditionalDecodingInfo;
        if (additionalDecodingInfo != null) {
            UseFFmpegMpeg4 = additionalDecodingInfo.IsUseFFmpegMpeg4;
            UseIpp61H264 = additionalDecodingInfo.IsUseIpp61H264;
            DeinterlacingMethod = additionalDecodingInfo.IppDeinterlacingMethod;
        } else {
            UseFFmpegMpeg4 = false;
            UseIpp61H264 = false;
            DeinterlacingMethod = default(IppDeinterlacingMethod);
        }
    }
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct ChannelSubscribeMessage : ISerializableMessage {
    public int Size { get; set; }
    public readonly ChannelStreamTypes StreamType;
    public readonly Guid ChannelId;
    public readonly Guid SourceId;

    public ChannelSubscribeMessage(ChannelStreamTypes streamType, Guid channelId, Guid sourceId) : this() {
        Size = Marshal.SizeOf<ChannelSubscribeMessage>();
        StreamType = streamType;
        ChannelId = channelId;
        SourceId = sourceId;
    }
}

/// <summary>
/// Both ids are 16-byte Guids, so the layout is 4 + 16 + 16 + 4 and Size comes to 40.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct StreamSessionMessage : ISerializableMessage {
    public int Size { get; set; }
    public readonly Guid SessionId;
    public readonly Guid ChannelId;
    public readonly int StreamIndex;

    public StreamSessionMessage(Guid sessionId, Guid channelId, int streamIndex) : this() {
        Size = Marshal.SizeOf<StreamSessionMessage>();
        SessionId = sessionId;
        ChannelId = channelId;
        StreamIndex = streamIndex;
    }
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct CommandRequestMessage : ISerializableMessage {
    public int Size { get; set; }
    public readonly Guid ClientId;
    public readonly CommandType Command;

    public CommandRequestMessage(Guid clientId, CommandType command) : this() {
        Size = Marshal.SizeOf<CommandRequestMessage>();
        ClientId = clientId;
        Command = command;
    }
}

/// <summary>
/// This is the smallest message: the 4-byte Size plus one 16-byte Guid, so Size is 20.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct SubscriberIdMessage : ISerializableMessage {
    public int Size { get; set; }
    public readonly Guid SubscriberId;

    public SubscriberIdMessage(Guid subscriberId) : this() {
        Size = Marshal.SizeOf<SubscriberIdMessage>();
        SubscriberId = subscriberId;
    }
}
