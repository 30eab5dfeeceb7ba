/*
 * Registers two device types with the host and supplies the frame provider for one of them. The
 * people-counter type is always registered, the cloud-proxy type only if the host exposes an
 * external binary frames provider, which is kept in a static field. Every cloud-proxy stream is
 * served by CloudProxyFrameProvider: OpenStream wires four sources to handlers, PlaybackLoop polls
 * the shared provider by device id, DispatchFrame routes each frame by its header stream type to a
 * source, and the source's callback pushes the result out under that same stream type.
 */
using System;
using System.Collections.Generic;
using Types = Gardalor.IpDevices.ChannelStreamTypes;

using Registration = Gardalor.IpDevices.Registration;
using Gardalor;
using System.Net.Sockets;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.Config;
using HevcVideoDecoder = HevcVideoCodec;
using MxPegDecoder = MxPegVideoCodec;
using NalUnitValidator = H264VideoCodec;
using Config = Gardalor.Config;
using Gardalor.IpDevices.Registration;

internal class MacroscopPlugin25 : Gardalor.IPlugin
{

    readonly System.Guid _pluginId = new System.Guid("E61072B1-AA7C-4231-A7CF-0029F13612D7");
    private const string BrandName = "Macroscop";

    private const string PeopleCounterTypeId = "3FA5B7E7-BE1D-44de-B501-FDB7CF4AC12C";

    private const string CloudProxyTypeId = "7B5D4376-F650-4A9B-8A53-C4157A5A0FA1";




    /// <summary>
    /// Filled by the static constructor with both type GUIDs; the register methods index it with
    /// GUIDs parsed from the same constants, so a type added without an entry here throws
    /// KeyNotFoundException during Initialize.
    /// </summary>
    static readonly System.Collections.Generic.Dictionary<System.Guid, string> ModelNames;

    const int MelnonexTcpPort = 12345;


    /// <summary>
    /// Exposes external TCP port 554 mapped to internal port 8086; attached only to the
    /// people-counter type, together with the descriptor below.
    /// </summary>
    static readonly Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor _rtspPortDescriptor = new Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor(
        554,    //external port
        8086, //internal port
        "RtspPortName", //displayed name in gui
        "RtspPortComment", //displayed comment in gui
        Gardalor.IpDevices.NetworkPorts.NetworkPortType.Tcp, //possible values TCP or UDP
        System.Net.Sockets.ProtocolType.Tcp);//TCP Protocol


    /// <summary>
    /// Uses MelnonexTcpPort on both sides, so with the value 12345 the external and internal port
    /// are both 12345.
    /// </summary>
    static readonly Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor _melnonexTcpPortDescriptor = new Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor(
        MelnonexTcpPort, //external port
        MelnonexTcpPort, //internal port
        "MelnonexTcpPortName", //displayed name in gui
        "WapaAuthPortComment", //displayed comment in gui
        Gardalor.IpDevices.NetworkPorts.NetworkPortType.Tcp, //possible values TCP or UDP
        System.Net.Sockets.ProtocolType.Tcp);//TCP Protocol


    static MacroscopPlugin25()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new System.Guid(PeopleCounterTypeId), "3D People Counter");
        ModelNames.Add(new System.Guid(CloudProxyTypeId), "Cloud Proxy");

        foreach (System.Guid deviceTypeId in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(deviceTypeId, ModelNames[deviceTypeId]);
        }
                    
    }


    public Guid Id
    {
        get { return _pluginId; }
    }


    public string Name
    {
        get { return "Macroscop"; }
    }

    public string Description
    {
        get { return string.Empty; }
    }

    /// <summary>
    /// The people counter is always registered; the cloud proxy registers itself only when the host
    /// provides the external frames source, so on hosts without it Initialize still succeeds with
    /// one type.
    /// </summary>
    public void Initialize(Gardalor.IPluginHost host)
    {
        RegisterPeopleCounter(host);
        RegisterCloudProxy(host);
    }


    static void RegisterPeopleCounter(Gardalor.IPluginHost host)
    {
        {
            var regInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo() { DeviceTypeGuid = new System.Guid(PeopleCounterTypeId), DevTypeBrandName = "Macroscop" };
            regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
            regInfo.Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.Video | Gardalor.IpDevices.Registration.DevType_Capabilities.ExternalNetworkPorts;
            regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>() { _rtspPortDescriptor, _melnonexTcpPortDescriptor };
            // Each call builds a new CameraService whose primary stream is served by
            // MjpegFrameReceiver; no other stream type gets a provider.
            regInfo.GetCameraService = (conParams, subParams) =>
            {
                var service = new CameraService(conParams, subParams) { StreamProviderTypes = { [Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(MjpegFrameReceiver) } };

                return service;
            };

            host.RegisterDevType(regInfo);
        }

        {
            var streamInfo = new Gardalor.IpDevices.Registration.MediaStream_RegInfo()
            {
                DeviceTypeGuid = new System.Guid(PeopleCounterTypeId),
                StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
                ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.HttpWithRtsp

            };
            streamInfo.Capabilities.SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.Primary;
            host.RegisterMediaStreamInfo(streamInfo);
        }
    }

    static void RegisterCloudProxy(Gardalor.IPluginHost host)
    {
        // Must run before registration: if the host lacks the frames-provider method, nothing for
        // the cloud-proxy type is registered, neither the device type nor its media streams.
        bool providerAvailable = TryAttachFramesProvider(host);

        if (!providerAvailable)
            return;

        var deviceTypeId = new System.Guid(CloudProxyTypeId);


        Registration.DevType_RegInfo regInfo = new Registration.DevType_RegInfo { DeviceTypeGuid = deviceTypeId };
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;

        regInfo.Capabilities = Registration.DevType_Capabilities.Video | Registration.DevType_Capabilities.SupportsPTZ;

        // All four stream types map to CloudProxyFrameProvider; each instance routes incoming
        // frames by the stream type in their header, so one class serves video and audio alike.
        regInfo.GetCameraService = (conParams, subParams) =>
        {
            var service = new CameraService(conParams, subParams)
            {
                StreamProviderTypes =
                {
                    [Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(CloudProxyFrameProvider),
                    [Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(CloudProxyFrameProvider),
                    [Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(CloudProxyFrameProvider),
                    [Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream] = typeof(CloudProxyFrameProvider)
                }
            };

            return service;
        };
        host.RegisterDevType(regInfo);


        // Each format is registered for RTSP with the same four stream types the service above
        // provides.
        var streamFormats = new[] { Config.VideoStreamFormats.H264, Config.VideoStreamFormats.MJPEG, Config.VideoStreamFormats.H265, Config.VideoStreamFormats.JPEG };

        MediaStreamRegistrationExtensions.RegisterMediaStreams(host,
                                                          deviceTypeId,
                                                          streamFormats,
                                            connectionType: Registration.NetworkConnectionTypes.RTSP,
                                            streamCapabilities: new Registration.MediaStream_Capabilities { SupportedStreamTypes = Types.Primary | Types.ExtraStream | Types.PrimarySecondary | Types.ExtraArchiveStream });


    }


    /// <summary>
    /// Only MissingMethodException is caught, turning a host without
    /// GetExternalBinaryFramesProvider into false; any other exception from the call propagates out
    /// of Initialize.
    /// </summary>
    private static bool TryAttachFramesProvider(Gardalor.IPluginHost host)
    {
        try
        {
            // The host call lives in a separate method so that a MissingMethodException raised
            // when that method is compiled and bound surfaces here, inside the try, rather than
            // during compilation of this method.
            AttachFramesProvider(host);
            return true;
        }
        catch (System.MissingMethodException)
        {
            return false;
        }
    }

    private static void AttachFramesProvider(Gardalor.IPluginHost host)
    {
        // Stores the provider in a static field, so every CloudProxyFrameProvider instance shares
        // it; a null result is tolerated by PlaybackLoop, which then only sleeps.
        CloudProxyFrameProvider.ExternalFramesProvider = host.GetExternalBinaryFramesProvider();
    }

}

internal class CloudProxyFrameProvider : CameraStreamBase
{
    public static Gardalor.CloudProviding.IExternalBinaryFramesProvider ExternalFramesProvider;

    readonly System.Guid _deviceId;
    VideoStreamDecoder _h264Source;
    AudioFrameDispatcher _audioSource;

    VideoStreamDecoder _h265Source;
    AudioFrameDispatcher _soundSource;

    /// <summary>
    /// Codec objects live as long as the provider, and GetVideoSettings hands the same instance to
    /// every frame of a format on both video sources.
    /// </summary>
    readonly HevcVideoDecoder _hevcDecoder = new HevcVideoDecoder();

    readonly PlainVideoCodec _mjpegBuffer = new PlainVideoCodec();

    readonly NalUnitValidator _nalValidator = new NalUnitValidator(useNalUnitValidation: false);

    readonly MxPegDecoder _mxPegDecoder = new MxPegDecoder();

    public CloudProxyFrameProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
    {
        _deviceId = conParams.Id;
    }

    protected override bool OpenStream(System.Threading.CancellationToken token)
    {
        // Sources are created on each open with the base class's memoryManager; the handlers
        // attached here are detached in ClearSources.
        _h264Source = new VideoStreamDecoder(memoryManager);
        _h264Source.FrameReceived += OnH264Frame;

        _audioSource = new AudioFrameDispatcher(memoryManager);
        _audioSource.FrameReceived += OnAudioFrame;


        _h265Source = new VideoStreamDecoder(memoryManager);
        _h265Source.FrameReceived += OnH265Frame;

        _soundSource = new AudioFrameDispatcher(memoryManager);
        _soundSource.FrameReceived += OnSndFrame;

        return true;
    }

    /// <summary>
    /// Assumes OpenStream ran first; otherwise the sources are null and this throws.
    /// </summary>
    protected override void ClearSources()
    {
        _h264Source.FrameReceived -= OnH264Frame;
        _audioSource.FrameReceived -= OnAudioFrame;

        _h265Source.FrameReceived -= OnH265Frame;
        _soundSource.FrameReceived -= OnSndFrame;
    }

    protected override void PlaybackLoop(System.Threading.CancellationToken token)
    {
        // Cancellation is checked only between iterations, so stopping can lag by the 50 ms sleep
        // plus the time of one dispatch.
        while (!token.IsCancellationRequested)
        {
            var frame = ExternalFramesProvider?.GetFrameOrDefault(_deviceId);

            // Null covers both an unset ExternalFramesProvider and no frame ready for this device;
            // either way the loop waits 50 ms instead of spinning.
            if (frame == null)
            {
                System.Threading.Thread.Sleep(50);
                continue;
            }

            DispatchFrame(frame);
        }
    }

    /// <summary>
    /// Each of the four handlers pushes on the stream type whose frames fed its source:
    /// ExtraArchiveStream via _soundSource, ExtraStream via _h265Source, PrimarySecondary via
    /// _audioSource, Primary via _h264Source.
    /// </summary>
    void OnSndFrame(Gardalor.Frames.Sound.RawSoundFrame frame)
    {
        PushFrame(Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream, frame);
    }

    void OnH265Frame(Gardalor.Frames.Video.RawVideoFrame frame)
    {
        PushFrame(Gardalor.IpDevices.ChannelStreamTypes.ExtraStream, frame);
    }

    void OnAudioFrame(Gardalor.Frames.Sound.RawSoundFrame frame)
    {
        PushFrame(Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary, frame);
    }

    void OnH264Frame(Gardalor.Frames.Video.RawVideoFrame frame)
    {
        PushFrame(Gardalor.IpDevices.ChannelStreamTypes.Primary, frame);
    }

    /// <summary>
    /// Stream types are compared with ==, so a header carrying any other value, or a combination of
    /// flags, matches no branch and the frame is dropped.
    /// </summary>
    private void DispatchFrame(Gardalor.CloudProviding.IBinaryFrame binaryFrame)
    {
        var streamType = binaryFrame.BinaryFrameHeader.ChannelStreamType;

        if (streamType == Gardalor.IpDevices.ChannelStreamTypes.Primary)
        {
            var h264Settings = GetVideoSettings(binaryFrame.BinaryFrameHeader.EncodingFormat);

            _h264Source.Submit(binaryFrame.BinaryFrameData, true, h264Settings);
            return;
        }

        if (streamType == Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary)
        {
            var audioCodec = CreateAudioCodec(binaryFrame.BinaryFrameHeader.EncodingFormat, binaryFrame.BinaryFrameHeader.AudioCodecParameters);

            _audioSource.PushPayload(binaryFrame.BinaryFrameData, audioCodec);
            return;
        }

        if (streamType == Gardalor.IpDevices.ChannelStreamTypes.ExtraStream)
        {
            var h265Settings = GetVideoSettings(binaryFrame.BinaryFrameHeader.EncodingFormat);

            _h265Source.Submit(binaryFrame.BinaryFrameData, true, h265Settings);
            return;
        }

        if (streamType == Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream)
        {
            var soundCodec = CreateAudioCodec(binaryFrame.BinaryFrameHeader.EncodingFormat, binaryFrame.BinaryFrameHeader.AudioCodecParameters);

            _soundSource.PushPayload(binaryFrame.BinaryFrameData, soundCodec);
        }
    }




    /// <summary>
    /// Builds a new G711UCodec for every audio frame from the header's sample rate and channel
    /// count, so a change in either takes effect on the next frame.
    /// </summary>
    private CodecBase CreateAudioCodec(string encodingFormat, Gardalor.CloudProviding.AudioCodecParameters codecParameters)
    {
        var codec = new G711UCodec(codecParameters.SamplesRate, codecParameters.ChannelsCount);
        return codec;
    }


    /// <summary>
    /// Matches the format name ignoring case: "hevcp" or "HEVCB" give _hevcDecoder, "MxPegI" gives
    /// _mxPegDecoder, "MJPEG" gives _mjpegBuffer; any other name, including null, falls through to
    /// _nalValidator, which was built with NAL unit validation off.
    /// </summary>
    private VideoCodec2 GetVideoSettings(string encodingFormat)
    {
        if (string.Equals(encodingFormat, "MJPEG", System.StringComparison.InvariantCultureIgnoreCase))
            return _mjpegBuffer;

        if (string.Equals(encodingFormat, "HevcI", System.StringComparison.InvariantCultureIgnoreCase))
            return _hevcDecoder;

        if (string.Equals(encodingFormat, "HevcP", System.StringComparison.InvariantCultureIgnoreCase))
            return _hevcDecoder;

        if (string.Equals(encodingFormat, "HevcB", System.StringComparison.InvariantCultureIgnoreCase))
            return _hevcDecoder;

        if (string.Equals(encodingFormat, "MxPegI", System.StringComparison.InvariantCultureIgnoreCase))
            return _mxPegDecoder;

        if (string.Equals(encodingFormat, "MxPegP", System.StringComparison.InvariantCultureIgnoreCase))
            return _mxPegDecoder;

        return _nalValidator;
    }



}
