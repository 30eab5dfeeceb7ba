/*
 * Registers six camera model families of one brand with the host. The static constructor fills
 * ModelNames and announces each model to DeviceTypeRegistry, and Initialize then calls one
 * Register method per model. Each Register method builds a DevType_RegInfo with model name, brand,
 * capabilities, network ports and, for some models, a discovery kit and an output sound codec. It
 * hands that to the host and then declares which video formats and connection types the model
 * streams with. The GetCameraService delegate stored in each registration is called later with
 * connection and sub-stream parameters, and it maps channel stream types to the classes that serve
 * them, often by the count or format of the sub-streams.
 */
using System.Collections.Generic;
using System;
using System.Net;
using System.Net.Sockets;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System.Text.RegularExpressions;
using MideDor.DevCon.Tantos.Models.TSiC211F.IO;
using MideDor.DevCon.Tantos.Models.TSiBeDeVnDn.Alarm;
using MideDor.DevCon.GarvoLix.Models.GarvoLix_IPC43WDN.IO.DigitalInputs;
using MideDor.DevCon.QBOR.Models.E5.Detection;
using MideDor.DevCon.J2000.Models.Dwv120Ir1Dn.DetectionIO;
using Tantos_TSiPle1F_DetectionSubStream = MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection.Caldabex_6xxx_DetectionSubStream;
using TantosPleMediaStream = DefaultSubStream;
using CameraAlarmOutputController = CameraStreaming.CameraAlarmOutputController;
using VolumeSubStream = GarvolixAudioStream;
using SecondarySubStream2 = GarvolixLiveSubStream;

/// <summary>
/// Holds no instance state: all per-model data lives in the static ModelNames map and in the
/// constants and port descriptors, so every instance registers the same models.
/// </summary>
public class TantosPlugin : IPlugin
{
	#region Implementation of IPlugin

	#region Fields

	#region Public fields

	// TSi-Cx11F
	public const string CxModelGuid = "97C9C5E3-72AF-4505-B9A3-B74DF834C1B5";
	// TSi-(P,Pm,DVm,DV,D,EB,B,FV)x1x(F,V)
	public const string MultiModelGuid = "22168566-7B5C-4341-A54F-62128DB55DDD";
	// TSi-PTZ311F
	public const string PtzModelGuid = "D29781A5-A584-4185-9D8F-988C4FC90098";
	// TSi-Ple1F, TSi-Dle1F
	public const string PleModelGuid = "8F8F5C67-91AF-4AE9-8362-87F60207B327";
	// TSi-SDW211Z22
	public const string SdwModelGuid = "1890DD2A-95E4-4D8E-AAB7-CDED68FD1E16";
	// TSi - (Be,De,Vn,Dn)
	public const string BeDeVnDnModelGuid = "74F64962-2552-4FC4-A98D-597D667BAA04";
	/// <summary>
	/// Besides naming the brand in each registration and in the Name property, the same string is
	/// the case-insensitive brand pattern given to the ONVIF discovery kits of the Cx and PTZ
	/// models.
	/// </summary>
	public const string BrandName = "Tantos";
	/// <summary>
	/// Map: device model guid -> device model name
	/// </summary>
	public static Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string>();

	#region Private fields
	/// <summary>
	/// PtzCameraControl3.PtzPort is used as both the internal and the external port number. This
	/// descriptor is attached only to the SDW model.
	/// </summary>
	private static readonly ExternalNetworkPortDescriptor PtzPortDescriptor = 
		new ExternalNetworkPortDescriptor(PtzCameraControl3.PtzPort,
										  PtzCameraControl3.PtzPort, "PtzPortName",
										  "PtzPortComment", NetworkPortType.Tcp,
										  ProtocolType.Tcp);
	#endregion
	#endregion

	/// <summary>
	/// Port 30001 is used as both the internal and the external TCP port; of the Register methods
	/// below, only RegisterMultiModel lists it.
	/// </summary>
	private static readonly ExternalNetworkPortDescriptor SoundTransmitPortDescriptor = new ExternalNetworkPortDescriptor(30001,	30001, "SoundTransmitPortName", "SoundTransmitPortComment", NetworkPortType.Tcp, ProtocolType.Tcp);
	#endregion

	/// <summary>
	/// Runs once, before any member of the class is first used, so ModelNames is filled before
	/// Initialize or the public static RegisterBeDeVnDnModel read it. Every Register method looks
	/// its model name up with the indexer, which throws KeyNotFoundException for a guid not added
	/// here.
	/// </summary>
	static TantosPlugin()
	{
		// Dictionary.Add throws ArgumentException on a duplicate key, so two constants with the
		// same guid text would make this static constructor throw, and every later use of the
		// class would fail with TypeInitializationException.
		ModelNames.Add(new Guid(CxModelGuid), "TSi-Cx11F(2.9)");
		ModelNames.Add(new Guid(MultiModelGuid), "TSi-(P,Pm,DVm,DV,D,EB,B,FV)x1x(F,V)");
		ModelNames.Add(new Guid(PtzModelGuid), "TSi-PTZ311F");
		ModelNames.Add(new Guid(PleModelGuid), "TSi-Ple1F, TSi-Dle1F");
		ModelNames.Add(new Guid(SdwModelGuid), "TSi-SDW211Z22(IR)");
		ModelNames.Add(new Guid(BeDeVnDnModelGuid), "TSi - (Be,De,Vn,Dn)");
		// Passes each model added above, with its display name, to DeviceTypeRegistry; the loop
		// runs only here, so entries added to ModelNames later are not announced.
		foreach (var modelGuid in ModelNames.Keys)
		{
			DeviceTypeRegistry.RegisterModel(modelGuid, ModelNames[modelGuid]);
		}
	}

	#region Properties

	/// <summary>
	/// An identifier of the plugin.
	/// </summary>
	public Guid Id
	{
		get
		{
			// A new Guid is built on each call, but from the same fixed text, so every call
			// returns an equal value.
			return new Guid("40b27785-1313-4d6e-9b53-e08b2532d48d");
		}
	}

	/// <summary>
	/// A name of some collection of the IP devices. It isn't used in the UI. It is used internally.
	/// </summary>
	public string Name
	{
		get
		{
			// Reuses BrandName, so the internal collection name and the brand in every
			// registration are the same string.
			return BrandName;
		}
	}

	/// <summary>
	/// An infomation about the plugin for the user. For example, author, description and so on.
	/// </summary>
	public string Description
	{
		get
		{
			// Returns an empty string, so no plugin information is offered to the user.
			return string.Empty;
		}
	}
	#endregion

	#region Methods

	#region Public methods

	/// <summary>
	/// This method will be called once when the plugin is loaded.
	/// </summary>
	/// <param name="host">
	/// A parameter which is an interface of the host of the plugin
	/// or the interface through which the plugin can call methods
	/// of the host.
	/// </param>
	public void Initialize(IPluginHost host)
	{

		// Each call registers its device type before its media streams; the six calls share only
		// the static fields and do not read one another's results.
		RegisterCxModel(host);
		RegisterMultiModel(host);
		RegisterPtzModel(host);
		RegisterPleModel(host);
		RegisterSdwModel(host);
		RegisterBeDeVnDnModel(host);
	}

	#endregion

	#region Private methods
	/// <summary>
	/// The GetCameraService delegate built here maps the second sub-stream pair only when exactly
	/// two sub-stream parameters arrive.
	/// </summary>
	private void RegisterCxModel(IPluginHost host)
	{
		var devType = new Gardalor.IpDevices.Registration.DevType_RegInfo()
					{
						DeviceTypeGuid = new Guid(CxModelGuid)
					};

		// This indexer lookup depends on the static constructor having added CxModelGuid.
		devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
		devType.DevTypeBrandName = BrandName;

		devType.GetDiscoveryKit = delegate
		                    	{
		                    		// The model pattern TSi-C\d11F takes one digit after the C, so
		                    		// TSi-C211F and tsi-c311f both fit it while TSi-C2111F does
		                    		// not. The admin/admin credentials are passed to the kit along
		                    		// with both patterns.
		                    		return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase),
		                    		                                              new Regex(@"TSi-C\d11F", RegexOptions.IgnoreCase),
		                    		                                              new NetworkCredential(
		                    		                                              	"admin", "admin"), RegexVerificationFlags.None);
		                    	};
		// Unlike the PTZ, Ple and SDW models, no DcPower flag is set here.
		devType.Capabilities = DevType_Capabilities.ExternalNetworkPorts | DevType_Capabilities.ControlableViaDevCon | DevType_Capabilities.DigitalOutputs | DevType_Capabilities.MotionDetection;
		devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		                                   	{
		                                   		NetworkPortCatalog.DefaultPortDescriptor
		                                   	};
		// G.711 µ-law codec for sound sent to the camera; the Multi model uses A-law instead.
		devType.SupportedOutputSoundCodec = new G711UOutputSoundCodec();
		devType.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		                     	{
									// The service starts from the host-supplied connection and
									// sub-stream parameters; the lines below only fill its
									// StreamClasses map and set its output controller.
									var camera = new CameraService(conParam, subParams);
									camera.StreamClasses[ChannelStreamTypes.IO] = typeof(Tantos_TSiC211F_AlarmSubStream);
		                     		camera.StreamClasses[ChannelStreamTypes.AudioDirect] = typeof(InstreamAudioStream);
		     								
		     								// The output controller gets the same connection
		     								// parameters as the service.
		     								camera.DigitalOutputs = new TantosDigitalOutputController(conParam);

											// Audio, Primary and motion-detection channels are all
											// served by the same player stream type.
											camera.StreamClasses[ChannelStreamTypes.Audio] = typeof(BrickcomMediaPlayerStream);
											camera.StreamClasses[ChannelStreamTypes.Primary] = typeof(BrickcomMediaPlayerStream);
		     								camera.StreamClasses[ChannelStreamTypes.MdStream] = typeof(BrickcomMediaPlayerStream);
											// Exactly two sub-streams enable the second pair; with
											// one sub-stream, or with more than two,
											// SoundAltStream and ExtraStream get no class.
											if (subParams.Length == 2)
											{
												camera.StreamClasses[ChannelStreamTypes.SoundAltStream] = typeof(BrickcomMediaPlayerStream);
												camera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(BrickcomMediaPlayerStream);
		     									
											}
		                     		return camera;
		                     	};
		host.RegisterDevType(devType);

		// Makes one media stream entry per video format, all over HTTP; among the three, only the
		// H.264 entry lists MdStream, so motion detection is declared for H.264 alone.
		host.RegisterMediaStreamInfo(new Gardalor.IpDevices.Registration.MediaStream_RegInfo
		                               	{
		                               		DeviceTypeGuid = new Guid(CxModelGuid),
		                               		StreamFormat = VideoStreamFormats.Mpeg4,
		                               		ConnectionType = NetworkConnectionTypes.Http,
		                               		Capabilities = {SupportedStreamTypes = ChannelStreamTypes.Audio | ChannelStreamTypes.SoundAltStream | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.IO}
		                               	});
		// Same stream types as the MPEG-4 entry plus MdStream.
		host.RegisterMediaStreamInfo(new Gardalor.IpDevices.Registration.MediaStream_RegInfo
		                               	{
		                               		DeviceTypeGuid = new Guid(CxModelGuid),
		                               		StreamFormat = VideoStreamFormats.H264,
		                               		ConnectionType = NetworkConnectionTypes.Http,
		                               		Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Audio | ChannelStreamTypes.SoundAltStream | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO },

		                               	});
		// MJPEG entry, with the same stream types as the MPEG-4 entry.
		host.RegisterMediaStreamInfo(new Gardalor.IpDevices.Registration.MediaStream_RegInfo
										{
											DeviceTypeGuid = new Guid(CxModelGuid),
											StreamFormat = VideoStreamFormats.MJpeg,
											ConnectionType = NetworkConnectionTypes.Http,
											Capabilities = {SupportedStreamTypes = ChannelStreamTypes.Audio | ChannelStreamTypes.SoundAltStream | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.IO}
										});
	}
	
	private void RegisterMultiModel(IPluginHost host)
	{
		var devType = new Gardalor.IpDevices.Registration.DevType_RegInfo()
		        	{
		        		DeviceTypeGuid = new Guid(MultiModelGuid)
		        	};

		devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
		devType.DevTypeBrandName = BrandName;
		// Unlike the Cx and PTZ models, discovery here does not go through an ONVIF kit with name
		// patterns.
		devType.GetDiscoveryKit = delegate
		                    	{
		                    		// SingleFinderDiscoveryKit wraps one TantosDeviceFinder with
		                    		// the admin/admin credentials; a new kit and finder are built
		                    		// each time the delegate runs.
		                    		var ddf = new SingleFinderDiscoveryKit(new TantosDeviceFinder(), new NetworkCredential("admin", "admin"));
		                    		return ddf;
		                    	};
		devType.Capabilities = DevType_Capabilities.ExternalNetworkPorts | DevType_Capabilities.MotionDetection | DevType_Capabilities.ControlableViaDevCon | DevType_Capabilities.DigitalOutputs;
		devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		                                   	{
		                                   		NetworkPortCatalog.DefaultPortDescriptor,
		                                   		SoundTransmitPortDescriptor
		                                   	};
		// A-law G.711, unlike the µ-law codec of the Cx and PTZ models.
		devType.SupportedOutputSoundCodec = new G711AOutputSoundCodec();
		devType.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		                     	{
									var camera = new CameraService(conParam, subParams);
		                     		// CameraAlarmOutputController is the using-alias for
		                     		// CameraStreaming.CameraAlarmOutputController.
		                     		camera.DigitalOutputs = new CameraAlarmOutputController(conParam);

		     								camera.StreamClasses[ChannelStreamTypes.IO] = typeof(GARVOLIX_IPC43WDN_AlarmSubStream);
		     								// VolumeSubStream is the using-alias for
		     								// GarvolixAudioStream.
		     								camera.StreamClasses[ChannelStreamTypes.AudioDirect] = typeof(VolumeSubStream);
		     								
											
											// Motion detection uses its own class, separate from
											// the IO alarm class above.
											camera.StreamClasses[ChannelStreamTypes.MdStream] = typeof(J2000_Dwv120_AlarmSubStream);

											// SecondarySubStream2 is the using-alias for
											// GarvolixLiveSubStream; one type serves both primary
											// video and audio.
											camera.StreamClasses[ChannelStreamTypes.Audio] = typeof(SecondarySubStream2);
		     								camera.StreamClasses[ChannelStreamTypes.Primary] = typeof(SecondarySubStream2);
		     								
		     								// As in the Cx model, only exactly two sub-stream
		     								// parameters map the second pair.
		     								if (subParams.Length == 2)
		     								{
		     									camera.StreamClasses[ChannelStreamTypes.SoundAltStream] = typeof(SecondarySubStream2);
		     									camera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(SecondarySubStream2);
		     								}
		                     		return camera;
		                     	};
		host.RegisterDevType(devType);
		// The single H.264-over-TCP entry lists every stream type the delegate can map. The
		// two-element DeviceParameters arrays are passed as created, with their elements at
		// default values.
		host.RegisterMediaStreamInfo(new Gardalor.IpDevices.Registration.MediaStream_RegInfo
		                               	{
		                               		DeviceTypeGuid = new Guid(MultiModelGuid),
		                               		StreamFormat = VideoStreamFormats.H264,
		                               		ConnectionType = NetworkConnectionTypes.Tcp,
		                               		Capabilities =
		                               			{
		                               				SupportedStreamTypes = ChannelStreamTypes.MdStream | ChannelStreamTypes.Audio | ChannelStreamTypes.SoundAltStream | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.IO | ChannelStreamTypes.AudioDirect,
		                               				SupportedExtraParameters = new DeviceParameters[2],
		                               				SupportedDeviceParameters = new DeviceParameters[2]
		                               			}
		                               	});
	}

																			
	/// <summary>
	/// Picks stream classes by the format of each sub-stream and adds a PtzCameraControl3
	/// controller.
	/// </summary>
	private void RegisterPtzModel(IPluginHost host)
	{
		var devType = new Gardalor.IpDevices.Registration.DevType_RegInfo { DeviceTypeGuid = new Guid(PtzModelGuid) };
		devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
		devType.DevTypeBrandName = BrandName;
		devType.GetDiscoveryKit = delegate
		                    	{
		                    		// Unlike the Cx pattern, this one names a single model, so
		                    		// only TSi-PTZ311F, in any letter case, fits it.
		                    		return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), 
		                    		                                        new Regex("TSi-PTZ311F", RegexOptions.IgnoreCase), 
																			new NetworkCredential("admin", "admin"), RegexVerificationFlags.None);
		                    	};
		devType.Capabilities = DevType_Capabilities.ExternalNetworkPorts | DevType_Capabilities.DigitalOutputs | DevType_Capabilities.DcPower | 
			DevType_Capabilities.MotionDetection | DevType_Capabilities.ControlableViaDevCon;
		devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
												{
													NetworkPortCatalog.DefaultPortDescriptor
												};
		devType.SupportedOutputSoundCodec = new G711UOutputSoundCodec();
		devType.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		                     	{
									var camera = new CameraService(conParam, subParams);
									// Digital outputs go through GpoOutputControl, a different
									// controller from those of the other models.
									camera.DigitalOutputs = new GpoOutputControl(conParam);
									// The PTZ controller gets address, login, password, id and
									// channel number straight from the connection parameters.
									camera.PtzController = new PtzCameraControl3(conParam.Address, conParam.Login, conParam.Password, conParam.Id,
		                                                                      conParam.ChannelNum);
		                     		
		     
									// Motion detection and direct audio are mapped whatever the
									// sub-stream formats are.
									camera.StreamClasses[ChannelStreamTypes.MdStream] = typeof(QBOR_E5_DetectionSubStream);
		     								camera.StreamClasses[ChannelStreamTypes.AudioDirect] = typeof(BoundedResolutionProvider);
		     								
		                     		// Requires at least one sub-stream parameter, because
		                     		// subParams[0] is read directly; an empty array throws
		                     		// IndexOutOfRangeException. The first stream picks its
		                     		// provider by format, and any other format, such as MJPEG,
		                     		// leaves Audio and Primary unmapped.
		                     		if (subParams[0].StreamFormat == VideoStreamFormats.H264)
		                     		{
		     									camera.StreamClasses[ChannelStreamTypes.Audio] = typeof(BrickcomFirstStreamProvider);
		     									camera.StreamClasses[ChannelStreamTypes.Primary] = typeof(BrickcomFirstStreamProvider);
		                     		}
		                     		else if (subParams[0].StreamFormat == VideoStreamFormats.Mpeg4)
		                     		{
		                     			camera.StreamClasses[ChannelStreamTypes.Audio] = typeof(BrickcomFirstStreamVariant);
		                     			camera.StreamClasses[ChannelStreamTypes.Primary] = typeof(BrickcomFirstStreamVariant);
		                     		}
		                     		// A second stream is mapped only when there are exactly two
		                     		// and the second is MJPEG; for example, H.264 plus H.264 maps
		                     		// no SoundAltStream or ExtraStream. The && short-circuit keeps
		                     		// subParams[1] from being read when only one exists.
		                     		if (subParams.Length == 2 && subParams[1].StreamFormat == VideoStreamFormats.MJpeg)
		                     		{
		     									camera.StreamClasses[ChannelStreamTypes.SoundAltStream] = typeof(BrickcomSecondStreamProvider);
		     									camera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(BrickcomSecondStreamProvider);
		                     		}
		                     		return camera;
		                     	};
		host.RegisterDevType(devType);

		// The H.264 and MPEG-4 entries offer the first-stream types, and the MJPEG entry offers
		// the second-stream types, matching the format checks in the delegate.
		host.RegisterMediaStreamInfo(new Gardalor.IpDevices.Registration.MediaStream_RegInfo
		                               	{
		                               		DeviceTypeGuid = new Guid(PtzModelGuid),
		                               		StreamFormat = VideoStreamFormats.H264,
		                               		ConnectionType = NetworkConnectionTypes.Tcp,
		                               		Capabilities = {SupportedStreamTypes = ChannelStreamTypes.MdStream | ChannelStreamTypes.Audio | ChannelStreamTypes.Primary | ChannelStreamTypes.AudioDirect},

		                               	});
		host.RegisterMediaStreamInfo(new Gardalor.IpDevices.Registration.MediaStream_RegInfo
		                               	{
		                               		DeviceTypeGuid = new Guid(PtzModelGuid),
		                               		StreamFormat = VideoStreamFormats.Mpeg4,
		                               		ConnectionType = NetworkConnectionTypes.Tcp,
		                               		Capabilities = {SupportedStreamTypes = ChannelStreamTypes.MdStream | ChannelStreamTypes.Audio | ChannelStreamTypes.Primary | ChannelStreamTypes.AudioDirect}
		                               	});
		host.RegisterMediaStreamInfo(new Gardalor.IpDevices.Registration.MediaStream_RegInfo
		                               	{
		                               		DeviceTypeGuid = new Guid(PtzModelGuid),
		                               		StreamFormat = VideoStreamFormats.MJpeg,
		                               		ConnectionType = NetworkConnectionTypes.Tcp,												
											Capabilities = {SupportedStreamTypes = ChannelStreamTypes.MdStream | ChannelStreamTypes.SoundAltStream | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.AudioDirect}
		                               	});
	}
	
	/// <summary>
	/// Sets no discovery kit and no output sound codec, and its delegate maps no Primary channel
	/// class.
	/// </summary>
	private void RegisterPleModel(IPluginHost host)
	{
	    var devType = new Gardalor.IpDevices.Registration.DevType_RegInfo { DeviceTypeGuid = new Guid(PleModelGuid) };
		devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
		devType.DevTypeBrandName = BrandName;
		devType.Capabilities = DevType_Capabilities.ExternalNetworkPorts | DevType_Capabilities.DigitalOutputs | DevType_Capabilities.DcPower | DevType_Capabilities.MotionDetection | DevType_Capabilities.ControlableViaDevCon;
		// The second port comes from CaldabexAlertPlugin, matching the Caldabex detection class
		// used for IO and motion detection.
		devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		                                   	{
		                                   		NetworkPortCatalog.DefaultPortDescriptor,
												CaldabexAlertPlugin.CaldabexPortDescriptor
		                                   	};
		devType.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		                     	{
		                     		var camera = new CameraService(conParam, subParams);
									// Tantos_TSiPle1F_DetectionSubStream is the using-alias for
									// Caldabex_6xxx_DetectionSubStream; one type serves both IO
									// and MdStream.
									camera.StreamClasses[ChannelStreamTypes.IO] = typeof(Tantos_TSiPle1F_DetectionSubStream);
		                     		camera.StreamClasses[ChannelStreamTypes.MdStream] = typeof(Tantos_TSiPle1F_DetectionSubStream);
		                     		// TantosPleMediaStream is the using-alias for
		                     		// DefaultSubStream.
		                     		camera.StreamClasses[ChannelStreamTypes.Audio] = typeof(TantosPleMediaStream);
		                     		// Only exactly two sub-stream parameters map SoundAltStream;
		                     		// unlike the other models, ExtraStream is never mapped.
		                     		if (subParams.Length == 2)
		                     		{
		                     			camera.StreamClasses[ChannelStreamTypes.SoundAltStream] = typeof(TantosPleMediaStream);
		                     		}
		                     		return camera;
		                     	};
		host.RegisterDevType(devType);

		// The H.264 entry declares all four stream types the delegate maps; the DeviceParameters
		// arrays have two elements left at default values.
		host.RegisterMediaStreamInfo(new Gardalor.IpDevices.Registration.MediaStream_RegInfo
									{
										DeviceTypeGuid = new Guid(PleModelGuid),
										StreamFormat = VideoStreamFormats.H264,
										ConnectionType = NetworkConnectionTypes.Tcp,
										Capabilities =
											{
												SupportedStreamTypes = ChannelStreamTypes.IO | ChannelStreamTypes.MdStream | ChannelStreamTypes.Audio | ChannelStreamTypes.SoundAltStream,
												SupportedExtraParameters = new DeviceParameters[2],
												SupportedDeviceParameters = new DeviceParameters[2]
											}
		                               	});
		// Goes through MediaStreamRegistrationExtensions.RegisterIfKnownFormat rather than
		// host.RegisterMediaStreamInfo, and lists only Audio and SoundAltStream, so IO and
		// MdStream are declared for H.264 alone.
		MediaStreamRegistrationExtensions.RegisterIfKnownFormat(host, new Gardalor.IpDevices.Registration.MediaStream_RegInfo
		                                                     	{
		                                                     		DeviceTypeGuid = new Guid(PleModelGuid),
		                                                     		StreamFormat = VideoStreamFormats.H265,
		                                                     		ConnectionType = NetworkConnectionTypes.Tcp,
		                                                     		Capabilities = {SupportedStreamTypes = ChannelStreamTypes.Audio | ChannelStreamTypes.SoundAltStream}
		                                                     	});

	}

	/// <summary>
	/// Sets no discovery kit and no output sound codec; PTZ control is paired with
	/// PtzPortDescriptor, and only H.264 is declared.
	/// </summary>
	private void RegisterSdwModel(IPluginHost host)
	{
	    var devType = new Gardalor.IpDevices.Registration.DevType_RegInfo {DeviceTypeGuid = new Guid(SdwModelGuid)};
		devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
		devType.DevTypeBrandName = BrandName;
		 
	    devType.Capabilities = DevType_Capabilities.ExternalNetworkPorts | DevType_Capabilities.MotionDetection | DevType_Capabilities.DigitalOutputs | DevType_Capabilities.ControlableViaDevCon |
	                     DevType_Capabilities.DcPower;
		devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		                                   	{
		                                   		NetworkPortCatalog.DefaultPortDescriptor,
												PtzPortDescriptor
		                                   	};
		devType.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		                     	{
		                     		var camera = new CameraService(conParam, subParams);
									// A PtzCameraControl3 instance serves as the PTZ controller
									// here. It is paired with PtzPortDescriptor in the port list
									// above, so both use PtzCameraControl3.PtzPort.
									camera.PtzController = new PtzCameraControl3(conParam.Address, conParam.Login, conParam.Password, conParam.Id, conParam.ChannelNum);
									// Digital outputs use AlarmOutputController, not the
									// GpoOutputControl of the PTZ model.
									camera.DigitalOutputs = new AlarmOutputController(conParam);
		                     		// One alarm class serves both motion detection and IO.
		                     		camera.StreamClasses[ChannelStreamTypes.MdStream] = typeof(J2000_Dwv120_AlarmSubStream);
		                     		camera.StreamClasses[ChannelStreamTypes.IO] = typeof(J2000_Dwv120_AlarmSubStream);

		                     		// subParams[0] must exist; only an H.264 first stream maps
		                     		// Audio and Primary, and any other format leaves them
		                     		// unmapped, matching the single H.264 media stream entry
		                     		// below.
		                     		if (subParams[0].StreamFormat == VideoStreamFormats.H264)
		                     		{
		                     			camera.StreamClasses[ChannelStreamTypes.Audio] = typeof(SecondarySubStream2);
		                     			camera.StreamClasses[ChannelStreamTypes.Primary] = typeof(SecondarySubStream2);
		                     		}

		                     		// The second pair depends only on there being exactly two
		                     		// sub-stream parameters, not on the second stream's format as
		                     		// in the PTZ model.
		                     		if (subParams.Length == 2)
		                     		{
		                     			camera.StreamClasses[ChannelStreamTypes.SoundAltStream] = typeof(SecondarySubStream2);
		                     			camera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(SecondarySubStream2);
		                     		}
		                     		return camera;
		                     	};
		host.RegisterDevType(devType);

		// Declares every stream type the delegate can map, with two-element DeviceParameters
		// arrays left at default values.
		host.RegisterMediaStreamInfo(new Gardalor.IpDevices.Registration.MediaStream_RegInfo
		                                                     	{
		                                                     		DeviceTypeGuid = new Guid(SdwModelGuid),
		                                                     		StreamFormat = VideoStreamFormats.H264,
		                                                     		ConnectionType = NetworkConnectionTypes.Tcp,
																	Capabilities =
																		{
																			SupportedStreamTypes = ChannelStreamTypes.MdStream | ChannelStreamTypes.Audio | ChannelStreamTypes.SoundAltStream | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.IO,
																			SupportedExtraParameters = new DeviceParameters[2],
																			SupportedDeviceParameters = new DeviceParameters[2]
																		}
		                                                     	});

	}

	/// <summary>
	/// Public and static, unlike the other Register methods, so it can be called without an
	/// instance; calling it still runs the static constructor first, which fills ModelNames. No
	/// DigitalOutputs capability or controller is set for this model.
	/// </summary>
	public static void RegisterBeDeVnDnModel(IPluginHost b)
	{
		// TSi-Be,De,Vn,Dn
		var devType = new DevType_RegInfo()
					{
						DeviceTypeGuid = new Guid(BeDeVnDnModelGuid)
					};

		devType.DevTypeModelName = ModelNames[devType.DeviceTypeGuid];
		devType.DevTypeBrandName = BrandName;

		devType.Capabilities = DevType_Capabilities.ExternalNetworkPorts | DevType_Capabilities.ControlableViaDevCon | DevType_Capabilities.MotionDetection;
		devType.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
		                                   	{
		                                   		NetworkPortCatalog.DefaultPortDescriptor
		                                   	};

		// The delegate ignores the sub-stream count and formats, and it maps no IO class.
		devType.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
		{
			var camera = new CameraService(conParam, subParams);

			// All four audio and video channel types map to TantosRealTimeStream unconditionally,
			// so even a single sub-stream gets SoundAltStream and ExtraStream classes.
			camera.StreamClasses[ChannelStreamTypes.Audio] = typeof(TantosRealTimeStream);
			camera.StreamClasses[ChannelStreamTypes.Primary] = typeof(TantosRealTimeStream);
			camera.StreamClasses[ChannelStreamTypes.SoundAltStream] = typeof(TantosRealTimeStream);
			camera.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(TantosRealTimeStream);
			// Motion detection uses its own alarm class, separate from the media stream type.
			camera.StreamClasses[ChannelStreamTypes.MdStream] = typeof(TantosBeDeVnDnAlarmSubStream);
			return camera;
		};
		
		
		b.RegisterDevType(devType);

		// Passes H.264 and H.265 over UDP with one capabilities set listing every type the
		// delegate maps; this is the only model declared over UDP.
		MediaStreamRegistrationExtensions.RegisterMediaStreams(b, devType.DeviceTypeGuid,
			new[] { VideoStreamFormats.H264, VideoStreamFormats.H265 },
			NetworkConnectionTypes.Udp,
			new MediaStream_Capabilities
				{
					SupportedStreamTypes = ChannelStreamTypes.Audio | ChannelStreamTypes.SoundAltStream | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream
				});
	}		
	#endregion
	#endregion
	#endregion
}
