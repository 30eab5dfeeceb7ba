/*
 * Registers two device models of one brand with the plugin host. Each registration carries
 * discovery rules, capabilities, an audio codec, network ports, a camera service built per
 * connection and a list of supported video formats. The static constructor fills a
 * GUID-to-model-name table before any instance exists, and both registration routines read their
 * model names from it. Initialize runs the two routines in turn; each registers the device type
 * first, then one media stream entry per video format.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using Gardalor;
using Gardalor.Config;
using Gardalor.SettingsDialogs;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

public class VerintDevicePlugin : IPlugin
{
	/// <summary>
	/// Model GUIDs are kept as strings and parsed wherever they are used. Parsing the same string
	/// gives an equal Guid, so dictionary lookups by the parsed value succeed.
	/// </summary>
	public const string S5xxxDeviceTypeGuid = "96F5D17B-A349-4FC9-A152-59E31B17773B";
	public const string V3320DeviceTypeGuid = "28DB1E44-4075-415C-B1E9-E4609007497A";
	
    public const string VerintBrandName = "Verint";
    
    /// <summary>
    /// The table is public and mutable, and the registration routines index it directly, so
    /// removing an entry makes their lookup throw KeyNotFoundException.
    /// </summary>
    public static Dictionary<Guid, string> ModelNamesByGuid= new Dictionary<Guid, string>();
    
    /// <summary>
    /// A new Guid is built on each read, but from the same string, so every read compares equal.
    /// </summary>
    public Guid Id { get { return new Guid("EFD3008D-AB36-4117-929A-BEB276114F3C"); } }
    public string Name { get { return VerintBrandName; } }
    
    public string Manufacturer { get { return "Macroscop"; } }

    /// <summary>
    /// Describes TCP port 5656 as an alarm source; only the second model lists it. Static field
    /// initializers run before the static constructor body.
    /// </summary>
    public static ExternalNetworkPortDescriptor VideoPushPortDescriptor =
        new ExternalNetworkPortDescriptor(5656, 5656,  "DetectionPortName",
                                          "DetectionPortComment", NetworkPortType.AlarmSource, ProtocolType.Tcp);
    
    static VerintDevicePlugin()
    {
    	// Add throws on a duplicate key; the two GUID strings differ, so both entries go in.
    	ModelNamesByGuid.Add(new Guid(S5xxxDeviceTypeGuid), "S5xxx Series");
    	ModelNamesByGuid.Add(new Guid(V3320DeviceTypeGuid), "V3320FD-DN");
    
        // Each model is also registered in the device type registry under the same GUID and name.
        foreach(var guid in ModelNamesByGuid.Keys)
        	DeviceTypeRegistry.RegisterModel(guid, ModelNamesByGuid[guid]);
    }
	
    /// <summary>
    /// Registers the S5xxx type before the V3320 type; neither routine depends on the other, only
    /// on the static table.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
    	Initialize_VId_S5xxx(host);
    	Initialize_VId_V3320FD(host);
    }
    
    private void Initialize_VId_S5xxx(IPluginHost host)
    {
        // GetDiscoveryKit builds a new kit on each call, holding a broadcast probe and a
        // verificator.
        DevType_RegInfo devTypeRegInfo = new DevType_RegInfo
			                             {
			                             	 DeviceTypeGuid = new Guid(S5xxxDeviceTypeGuid),
			                             	 GetDiscoveryKit = () =>
			                             	 {
			                             		 DiscoveryKit discoveryKit = new DiscoveryKit();
			                             		 // The brand and model patterns are both
			                             		 // case-insensitive and unanchored. S5\d{3} matches
			                             		 // S5 plus three digits anywhere, so both S5120 and
			                             		 // XS5120-B pass. Devices are checked for uniqueness
			                             		 // by MAC.
			                             		 discoveryKit.AddTools(
			                             		 	new BroadcastProbe(),
			                             		 	new RegexVerificator(new Regex(VerintBrandName, RegexOptions.IgnoreCase),
			                             		                         new Regex(@"S5\d{3}", RegexOptions.IgnoreCase),
			                             		                         RegexVerificationFlags.CheckUniquenessByMAC));
			                             		 // Every kit carries the same fixed user name and
			                             		 // password as its authentication information.
			                             		 discoveryKit.AuthInformation = new NetworkCredential("admin", "admin");
			                             		 return discoveryKit;
			                             	 },
			                             };
        // Looked up by the GUID just set; the static constructor makes sure the entry exists.
        devTypeRegInfo.DevTypeModelName = ModelNamesByGuid[devTypeRegInfo.DeviceTypeGuid];
        devTypeRegInfo.DevTypeBrandName = VerintBrandName;
        // The flags are combined with bitwise OR, so the type advertises all four capabilities
        // together.
        devTypeRegInfo.Capabilities = DevType_Capabilities.HasNetworkAddress |
            DevType_Capabilities.HasGateway |
            DevType_Capabilities.HasUserName |
            DevType_Capabilities.HasExceptionalModelNames;

        // This codec is fixed for every connection of this type; 320*2 is passed as 640.
        devTypeRegInfo.SupportedOutputSoundCodec = new G711UOutputSoundCodec(8000, 320*2);

        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            PortDescriptors.HttpPortDescriptor
        };

        // Runs per connection and creates a new camera service whose map picks the class that
        // serves each channel type.
        devTypeRegInfo.GetCameraService = (conParam, subParams) =>
        {
            var cameraService = new CameraService(conParam, subParams)
                                {
                                    IoController = new VivotekDigitalIoController(conParam)
                                };
            cameraService.StreamTypeMap[ChannelStreamTypes.IO] = typeof(MideDor.DevCon.Vivotek.Models.Vivotek_7xxx_8xxxCam.IO.Vivotek_7xxx_8xxx_IOSubStream);
            cameraService.StreamTypeMap[ChannelStreamTypes.Audio] = typeof(VivotekAudioStream);
            cameraService.StreamTypeMap[ChannelStreamTypes.RemoteControl] = typeof(VivotekRtpFramePlayer);
            cameraService.StreamTypeMap[ChannelStreamTypes.Video] = typeof(VivotekRtpFramePlayer);
            cameraService.StreamTypeMap[ChannelStreamTypes.UserMotion] = typeof(VivotekRtpFramePlayer);
            // ContImpFCol_0 and Blc get a class only when exactly two sub-stream parameter sets
            // are given. With one set those keys are absent from the map, even though the media
            // stream entries below still declare both types.
            if (subParams.Length == 2)
            {
                cameraService.StreamTypeMap[ChannelStreamTypes.ContImpFCol_0] = typeof(VivotekRtpFramePlayer);
                cameraService.StreamTypeMap[ChannelStreamTypes.Blc] = typeof(VivotekRtpFramePlayer);
            }
            return cameraService;
        };

        host.RegisterDevType(devTypeRegInfo);
        
		
		// The three format entries (JPEG, MPEG4, H264) all use TCP and the same stream type mask;
		// only StreamFormat differs.
		var mediastreamInfoVideoJPEG = new MediaStream_RegInfo()
		{
		    DeviceTypeGuid = new Guid(S5xxxDeviceTypeGuid),
		    StreamFormat = VideoStreamFormats.JPEG,
		    ConnectionType = NetworkConnectionTypes.TCP,
		};
		mediastreamInfoVideoJPEG.Capabilities.SupportedStreamTypes =
		    ChannelStreamTypes.Video | ChannelStreamTypes.UserMotion |
		    ChannelStreamTypes.ContImpFCol_0 | ChannelStreamTypes.Blc |
		    ChannelStreamTypes.Audio | ChannelStreamTypes.RemoteControl |
		    ChannelStreamTypes.IO;
		// A two-element array whose elements keep their default values.
		mediastreamInfoVideoJPEG.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(mediastreamInfoVideoJPEG);
		
		var mediastreamInfoVideoMPEG4 = new MediaStream_RegInfo()
		{
		    DeviceTypeGuid = new Guid(S5xxxDeviceTypeGuid),
		    StreamFormat = VideoStreamFormats.MPEG4,
		    ConnectionType = NetworkConnectionTypes.TCP,
		};
		mediastreamInfoVideoMPEG4.Capabilities.SupportedStreamTypes =
		    ChannelStreamTypes.Video | ChannelStreamTypes.UserMotion |
		    ChannelStreamTypes.ContImpFCol_0 | ChannelStreamTypes.Blc |
		    ChannelStreamTypes.Audio | ChannelStreamTypes.RemoteControl |
		    ChannelStreamTypes.IO;
		mediastreamInfoVideoMPEG4.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(mediastreamInfoVideoMPEG4);
		
		var mediastreamInfoVideoH264 = new MediaStream_RegInfo()
		{
		    DeviceTypeGuid = new Guid(S5xxxDeviceTypeGuid),
		    StreamFormat = VideoStreamFormats.H264,
		    ConnectionType = NetworkConnectionTypes.TCP,
		};
		mediastreamInfoVideoH264.Capabilities.SupportedStreamTypes =
		    ChannelStreamTypes.Video | ChannelStreamTypes.UserMotion |
		    ChannelStreamTypes.ContImpFCol_0 | ChannelStreamTypes.Blc |
		    ChannelStreamTypes.Audio | ChannelStreamTypes.RemoteControl |
		    ChannelStreamTypes.IO;
		mediastreamInfoVideoH264.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(mediastreamInfoVideoH264);			
    }
    
    /// <summary>
    /// Same layout as the S5xxx routine, with the differences noted below.
    /// </summary>
    private void Initialize_VId_V3320FD(IPluginHost host)
    {
        DevType_RegInfo devTypeRegInfo = new DevType_RegInfo
			                             {
			                             	 DeviceTypeGuid = new Guid(V3320DeviceTypeGuid),
			                             	 GetDiscoveryKit = () =>
			                             	 {
			                             		 DiscoveryKit discoveryKit = new DiscoveryKit();
			                             		 discoveryKit.AddTools(
			                             		 	new BroadcastProbe(),
			                             		 	new RegexVerificator(new Regex(VerintBrandName, RegexOptions.IgnoreCase),
			                             		                         new Regex(@"V3320", RegexOptions.IgnoreCase),
			                             		                         RegexVerificationFlags.CheckUniquenessByMAC));
			                             		 discoveryKit.AuthInformation = new NetworkCredential("admin", "admin");
			                             		 return discoveryKit;
			                             	 },
			                             };
        devTypeRegInfo.DevTypeModelName = ModelNamesByGuid[devTypeRegInfo.DeviceTypeGuid];
        devTypeRegInfo.DevTypeBrandName = VerintBrandName;
        devTypeRegInfo.Capabilities = DevType_Capabilities.HasNetworkAddress |
            DevType_Capabilities.HasGateway |
            DevType_Capabilities.HasUserName |
            DevType_Capabilities.HasExceptionalModelNames;


        // Unlike the S5xxx type, the codec is chosen per connection: a provider built from the
        // connection parameters returns its lowest-bitrate codec.
        devTypeRegInfo.GetOutputSoundCodec = (connectionParameters) =>
        {
            return
                new OutputSoundCodecProvider(connectionParameters)
                    .GetOutputSoundCodecWithLowestBitrate();
        };
        
        // The advertised codec is a DynamicOutputSoundCodec rather than a fixed one, next to the
        // per-connection getter above.
        devTypeRegInfo.SupportedOutputSoundCodec =
            new DynamicOutputSoundCodec();

        // Adds the static 5656 TCP descriptor next to the HTTP port, so this type reuses that
        // single shared object.
        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            PortDescriptors.HttpPortDescriptor,
            VideoPushPortDescriptor
        };            
        
        // The per-connection camera service uses a different I/O controller and stream classes;
        // ContImpFCol_0 and Blc again need exactly two sub-stream sets.
        devTypeRegInfo.GetCameraService = (conParam, subParams) =>
        {
            var cameraService = new CameraService(conParam, subParams)
                                {
                                    IoController = new BewardStreamHelper(conParam)
                                };
            cameraService.StreamTypeMap[ChannelStreamTypes.IO] = typeof(MideDor.DevCon.Beward.Models.BD_Series.IO.Beward_BD_IO_SubStream);
            cameraService.StreamTypeMap[ChannelStreamTypes.Audio] = typeof(BewardStream);
            cameraService.StreamTypeMap[ChannelStreamTypes.RemoteControl] = typeof(BewardAudioStream);
            cameraService.StreamTypeMap[ChannelStreamTypes.Video] = typeof(BewardSubStream);
            cameraService.StreamTypeMap[ChannelStreamTypes.UserMotion] = typeof(BewardSubStream);
            if (subParams.Length == 2)
            {
                cameraService.StreamTypeMap[ChannelStreamTypes.ContImpFCol_0] = typeof(BewardSubStream);
                cameraService.StreamTypeMap[ChannelStreamTypes.Blc] = typeof(BewardSubStream);
            }
            return cameraService;
        };

        host.RegisterDevType(devTypeRegInfo);
        
		
		// Only JPEG and H264 are registered for this model; no MPEG4 entry is made.
		var mediastreamInfoVideoJPEG = new MediaStream_RegInfo()
		{
		    DeviceTypeGuid = new Guid(V3320DeviceTypeGuid),
		    StreamFormat = VideoStreamFormats.JPEG,
		    ConnectionType = NetworkConnectionTypes.TCP,
		};
		mediastreamInfoVideoJPEG.Capabilities.SupportedStreamTypes =
		    ChannelStreamTypes.Video | ChannelStreamTypes.UserMotion |
		    ChannelStreamTypes.ContImpFCol_0 | ChannelStreamTypes.Blc |
		    ChannelStreamTypes.Audio | ChannelStreamTypes.RemoteControl |
		    ChannelStreamTypes.IO;
		mediastreamInfoVideoJPEG.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(mediastreamInfoVideoJPEG);
		
		var mediastreamInfoVideoH264 = new MediaStream_RegInfo()
		{
		    DeviceTypeGuid = new Guid(V3320DeviceTypeGuid),
		    StreamFormat = VideoStreamFormats.H264,
		    ConnectionType = NetworkConnectionTypes.TCP,
		};
		mediastreamInfoVideoH264.Capabilities.SupportedStreamTypes =
		    ChannelStreamTypes.Video | ChannelStreamTypes.UserMotion |
		    ChannelStreamTypes.ContImpFCol_0 | ChannelStreamTypes.Blc |
		    ChannelStreamTypes.Audio | ChannelStreamTypes.RemoteControl |
		    ChannelStreamTypes.IO;
		mediastreamInfoVideoH264.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
		host.RegisterMediaStreamInfo(mediastreamInfoVideoH264);
    }
    
}
