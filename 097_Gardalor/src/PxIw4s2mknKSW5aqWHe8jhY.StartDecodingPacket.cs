// The attach command CommandSerializer writes and reads.
using Gardalor;
using Gardalor.Config;
using QuabeTec.DecodingServer.Common.Serializing.Commands;
using QuabeTec.PlatformInvoke;
using Gardalor.IpDevices;
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Wire layout for a start-decoding request: fields are packed with no padding (Pack = 1) in
/// declaration order, so reordering, adding or retyping a field changes the bytes the decoding
/// server reads.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct StartDecodingPacket : IBinaryStructure
{
    /// <summary>
    /// Must stay the first field so the receiver can read the total packet length before the body;
    /// every constructor fills it from Marshal.SizeOf of the struct.
    /// </summary>
    private int _size;
    public readonly ChannelStreamTypes ChannelStreamType;
    public readonly Guid ChannelId;
    public readonly Guid DecoderId;
    public readonly Int32 MaxConcurrentUsedDecodedFrame;
    public readonly Double DecodingFps;
    public readonly Boolean DecodingFpsLimitOnlyForMjpeg;
    public readonly Boolean ForceUseAltVideoDecoder;
    public readonly Int32 ScaledWidth;
    public readonly Int32 ScaledHeight;
    public readonly IppScaleQuality ScalingQuality;
    public readonly McPixelFormats PixelFormat;
    public readonly RotationModes RotationMode;
    public readonly Boolean IsUseFFmpegMpeg4;
    public readonly Boolean IsUseIpp61H264;
    public readonly IppDeinterlacingMethod IppDeinterlacingMethod;

    public int Size
    {
        get
        {
            return _size;
        }
        set
        {
            _size = value;
        }
    }

    public StartDecodingPacket(DecodingChannel channel) : this()
    {
        // Marshal.SizeOf gives the packed unmanaged size, which can differ from the managed size;
        // the value sent must match the bytes actually marshalled.
        Size = Marshal.SizeOf<StartDecodingPacket>();
        ChannelStreamType = channel.StreamType;
        ChannelId = channel.ChannelId;
        DecoderId = channel.DecodingSubscriber.ProviderId;
        MaxConcurrentUsedDecodedFrame = channel.DecodingSubscriber.DecodingSettings.MaxConcurrentUsedDecodedFrame;
        DecodingFps = channel.DecodingSubscriber.DecodingSettings.DecodingFps;
        DecodingFpsLimitOnlyForMjpeg = channel.DecodingSubscriber.DecodingSettings.DecodingFpsLimitOnlyForMjpeg;
        ForceUseAltVideoDecoder = channel.DecodingSubscriber.DecodingSettings.ForceUseAltVideoDecoder;
        ScaledWidth = channel.DecodingSubscriber.DecodingSettings.PostDecodingParameters.ScaledWidth;
        ScaledHeight = channel.DecodingSubscriber.DecodingSettings.PostDecodingParameters.ScaledHeight;
        // PixelFormat is assigned before ScalingQuality while the struct declares them the other
        // way round; order of assignment does not matter, only field declaration order sets the
        // layout.
        PixelFormat = channel.DecodingSubscriber.DecodingSettings.PostDecodingParameters.PixelFormat;
        ScalingQuality = channel.DecodingSubscriber.DecodingSettings.PostDecodingParameters.ScalingQuality;
        RotationMode = channel.RotationMode;
        var additionalDecodingInfo = channel.DecodingSubscriber.DecodingSettings.AdditionalDecodingInfo;
        // Additional decoding info is optional; when it is null the three dependent fields are
        // sent as false, false and the enum default rather than left to chance.
        if (additionalDecodingInfo != null)
        {
            IsUseFFmpegMpeg4 = additionalDecodingInfo.IsUseFFmpegMpeg4;
            IsUseIpp61H264 = additionalDecodingInfo.IsUseIpp61H264;
            IppDeinterlacingMethod = additionalDecodingInfo.IppDeinterlacingMethod;
            // Early return skips the default assignments below, which would otherwise overwrite
            // the values just copied.
            return;
        }
        IsUseFFmpegMpeg4 = false;
        IsUseIpp61H264 = false;
        IppDeinterlacingMethod = default(IppDeinterlacingMethod);
    }
}
