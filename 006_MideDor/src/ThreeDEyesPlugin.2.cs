/*
 * Registers a second camera model with the host in the same shape as the other plugin: a static
 * constructor registers the model name, and Initialize registers one device type followed by two
 * stream records. Here discovery uses an OnvifDeviceFinder and an OnvifDeviceVerificator with a
 * model regular expression. The camera service also adds third, multicast, event and audio
 * streams, and the device type declares an output sound codec.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.OutputSoundCodecs;

using Basic.Device.Discovery.Verificators.RegularExpression;

public class ThreeDEyesPlugin : IPlugin
{
    public const string ModelGuid = "56523A12-8526-4DAC-8F90-AD8199C91A70";
    public const string BrandName = "PCC ELEKTRONIK";

    public static Dictionary<Guid, string> ModelNames;

    static ThreeDEyesPlugin()
    {
        ModelNames =
        new Dictionary<Guid, string> 
		    { 
			    {new Guid(ModelGuid), "3DEyes"}
		    };

        foreach (var deviceId in ModelNames.Keys)
        {
            // Registration runs once per type load, before Initialize reads ModelNames by the same
            // GUID.
            DeviceTypeRegistry.RegisterModel(deviceId, ModelNames[deviceId]);
        }
    }

    public Guid Id
    {
        get { return new Guid("01CB6620-7B9C-4A27-A49B-721ED3B2E7B3"); }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string PlatformName
    {
        get { return "Macroscop"; }
    }

    /// <summary>
    /// The pattern is case-insensitive and unanchored, so any model string containing 3deyes
    /// matches, for example one ending in 3DEYES-X.
    /// </summary>
    private readonly Regex _modelRegex =
        new Regex("3DEyes", RegexOptions.IgnoreCase);

    public void Initialize(IPluginHost host)
    {
        RegisterIpDevice(host);
    }

    private void RegisterIpDevice(IPluginHost host)
    {
        DevType_RegInfo devTypeInfo = new DevType_RegInfo { DeviceTypeGuid = new Guid(ModelGuid) };
        devTypeInfo.DevTypeModelName = ModelNames[devTypeInfo.DeviceTypeGuid];
        devTypeInfo.DevTypeBrandName = BrandName;
        // Passing the method group gives the host CreateDiscoveryKit itself, so a new kit is built
        // on every call.
        devTypeInfo.GetDiscoveryKit = this.CreateDiscoveryKit;
           devTypeInfo.Capabilities =
               DevType_Capabilities.AudioOutSupports |
               DevType_Capabilities.CapPresetPositionSupports |
               DevType_Capabilities.CapPTZSupports |
               DevType_Capabilities.StreamDecodingSupports;
        devTypeInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>
        {
			PortDescriptors.Default80,
		};
        // Primary, third, events and audio classes are always set; secondary and multicast are
        // added only with exactly two sub-stream parameters.
        devTypeInfo.GetCameraService = (conParam, subParams) =>
		{

			CameraService camServ = new CameraService(conParam, subParams);

			camServ.StreamClasses[ChannelStreamTypes.Primary] = typeof(MacroscopMediaStream);

			camServ.StreamClasses[ChannelStreamTypes.Thirdly] = typeof(MacroscopMediaStream);
			camServ.StreamClasses[ChannelStreamTypes.Events] = typeof(MideDor.DevCon.GTvs.IO.DigitalInputs.GTvs_GTI_AlarmSubStream);

			camServ.PtzController = new MacroscopPtzController(conParam);
			
			if (subParams.Length == 2)
			{
				camServ.StreamClasses[ChannelStreamTypes.Secondary] = typeof(MacroscopMediaStream);
				camServ.StreamClasses[ChannelStreamTypes.Multicast]   = typeof(MacroscopMediaStream);
			}

			camServ.StreamClasses[ChannelStreamTypes.Audio] = typeof(AudioStream);

			return camServ;

		};
        // A G.711 A-law output codec pairs with the AudioOutSupports capability declared above.
        devTypeInfo.SupportedOutputSoundCodec = new G711AOutputSoundCodec();

        host.RegisterDevType(devTypeInfo);

		// Both stream records use a Secure connection and advertise the same six stream types;
		// they differ only in video format.
		MediaStream_RegInfo mediaStreamInfo = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid(ModelGuid),
			StreamFormat = VideoStreamFormats.MJPEG,
			ConnectionType = NetworkConnectionTypes.Secure,
		};
		mediaStreamInfo.Capabilities.SupportedStreamTypes =
			ChannelStreamTypes.Primary |
			ChannelStreamTypes.Secondary |
			ChannelStreamTypes.Thirdly |
			ChannelStreamTypes.Multicast |
			ChannelStreamTypes.Audio |
			ChannelStreamTypes.Events;

		host.RegisterMediaStreamInfo(mediaStreamInfo);

		MediaStream_RegInfo mediaStreamInfo2 = new MediaStream_RegInfo
		{
			DeviceTypeGuid = new Guid(ModelGuid),
			StreamFormat = VideoStreamFormats.Mpeg2TransportStream,
			ConnectionType = NetworkConnectionTypes.Secure,
		};
		mediaStreamInfo2.Capabilities.SupportedStreamTypes =
			ChannelStreamTypes.Primary |
			ChannelStreamTypes.Secondary |
			ChannelStreamTypes.Thirdly |
			ChannelStreamTypes.Multicast |
			ChannelStreamTypes.Audio |
			ChannelStreamTypes.Events;

		host.RegisterMediaStreamInfo(mediaStreamInfo2);


    }

    private DiscoveryKit CreateDiscoveryKit()
    {
        DiscoveryKit result = new DiscoveryKit();

        // The same regex instance fills both pattern arguments, with no extra verification flags.
        result.AddTools(
            new OnvifDeviceFinder(),
            new OnvifDeviceVerificator(
                this._modelRegex, this._modelRegex, RegexVerificationFlags.None));

        // Fixed default credentials accompany the kit for discovery.
        result.AuthInformation = new NetworkCredential("admin", "admin");

        return result;
    }
}
