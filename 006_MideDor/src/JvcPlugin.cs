/*
 * Registers one device type and its HTTP stream formats with the plugin host. The static
 * constructor fills the model table and registers each model in DeviceTypeRegistry before the
 * class is first used. Initialize then sets the camera log manager and calls RegisterDeviceTypes.
 * That method registers the device type with discovery, capabilities and a camera-service factory,
 * then registers JPEG, MPEG-4 and H.264 streams under the same DeviceTypeId. The factory maps each
 * sub-stream's format to a provider type taken from the aliases at the top.
 */
using System;
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.Frames.Video.YuvStreaming;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Basic.BinaryValueConversion;
using Basic.Data;
using Basic.Parsing;
using Basic.Parsing.TransportLevel;
using Basic.Parsing.TransportLevel.Chunks;
using Basic.Parsing.TransportLevel.Parser;
using Basic.Parsing.TransportLevel.Parser.Utils;
using Basic.Parsing.TransportLevel.Pattern;
using Newtonsoft.Json;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using Basic.Device.Discovery;
using System.ServiceModel.Discovery;
using CameraServiceProvider = Gardalor.IpDevices.Registration.CameraService;
using DiscoveryKit2 = OnvifDiscoveryKit;
using H264FrameProvider = IpDevices.JassunJSI.H264FrameProvider;
using Mpeg4FrameProvider = IpDevices.JassunJSI.Mpeg4FrameProvider;
using JpegFrameProvider = JpegStream;
using CameraApiClient = PtzController6;

public class JvcPlugin: IPlugin {
	
    /// <summary>
    /// Parsed into a Guid for the model table, the device-type registration and all three
    /// media-stream registrations, so each of those lookups depends on this one value.
    /// </summary>
    public const String DeviceTypeId = "835AF6F9-4283-45ba-A024-C74C4376B822";
	
    public const String BrandName = "JVC";

    /// <summary>
    /// Filled by the static constructor; RegisterDeviceTypes reads the model name from it using the
    /// Guid of DeviceTypeId.
    /// </summary>
    public static Dictionary<Guid, String> DeviceModels;
	
    /// <summary>
    /// Runs once before the class is first used; with the single entry added here, it makes one
    /// DeviceTypeRegistry call.
    /// </summary>
    static JvcPlugin() {
        DeviceModels= new Dictionary<Guid, String>();
        
		DeviceModels.Add(new Guid(DeviceTypeId), "VN-(Cxxx, Xxxx, Vxxx, Hxxx)");

        foreach (var deviceGuid in DeviceModels.Keys) {
            DeviceTypeRegistry.RegisterModel( deviceGuid, DeviceModels[deviceGuid]);
        }
    }

    public Guid Id {
		get{
			// The Guid is parsed from a fixed string on each read, so every call returns an equal
			// value.
			return new Guid("FE2BFFAA-B121-46e1-8B2B-33D54587135A");
		}
	}
	
	public string Name {
		get{
			return BrandName;
		}
	}
	
	public string Author {
		get{
			return "Macroscop";
		}
	}
	
	public void Initialize(Gardalor.IPluginHost host) {
		// The log manager is assigned before any registration with the host takes place.
		LogFacade.LogManager= host.GetCamerasLogManager();
		RegisterDeviceTypes(host);
    }
    
	private void RegisterDeviceTypes(Gardalor.IPluginHost host) {
        DevType_RegInfo regInfo= new DevType_RegInfo{
            DeviceTypeGuid= new Guid(DeviceTypeId),
            
        };
        regInfo.GetDiscoveryKit= delegate(){
			// The brand regex is case-insensitive and unanchored, so any text containing jvc, JVC
			// or Jvc in any position matches.
			return new DiscoveryKit2(new Regex(BrandName, RegexOptions.IgnoreCase));
        };
        
		//Используется для отображения на окне "Менеджер устройств"
        regInfo.DevTypeModelName= DeviceModels[regInfo.DeviceTypeGuid];
        
		//Используется для отображения на окне "Менеджер устройств"
		regInfo.DevTypeBrandName= BrandName;
  		
		//Определяем возможности устройства
        regInfo.Capabilities=  0|DevType_Capabilities.Discovery|DevType_Capabilities.Discovery|DevType_Capabilities.Audio;
  		
  		//Если у этой модели есть другие новые серии
      	regInfo.DeviceAlternativeGuids= new Guid[]{new Guid("3FB2E7B9-66D0-48C9-A70C-ACD4A58FBA13") } ;
  		
		//Возвращает экземпляр видеокамеры
		regInfo.GetCameraService= delegate(ConnectionParameters conParam, SubStreamParameters[] subParams){
			// subParams must hold at least one element, because subParams[0] is read
			// unconditionally.
			var created= new CameraServiceProvider(conParam, subParams);
			// Each camera service gets its own PTZ client, built from the connection's address,
			// login and password.
			created.PtzController= new CameraApiClient(conParam.Address, conParam.Login, conParam.Password);

            // каждый сабстрим находим в списке зарегистрированных 
            if (subParams[0].StreamFormat == VideoStreamFormats.Jpeg) {
                // The primary provider type is chosen by the first sub-stream's format; a format
                // other than JPEG, MPEG-4 or H.264 leaves no Primary entry.
                created.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(JpegFrameProvider);
            } else if (subParams[0].StreamFormat == VideoStreamFormats.Mpeg4) {
                created.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(Mpeg4FrameProvider);
            } else if (subParams[0].StreamFormat == VideoStreamFormats.H264) {
                created.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(H264FrameProvider);
            }
            
            // An extra stream is mapped only when exactly two sub-streams are given; with one
            // sub-stream, or more than two, no ExtraStream entry is set.
            if (subParams.Length == 2) {
                if (subParams[1].StreamFormat == VideoStreamFormats.Jpeg) {
                    created.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(JpegFrameProvider);
                } else if (subParams[1].StreamFormat == VideoStreamFormats.H264) {
                    created.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(H264FrameProvider);
                } else if (subParams[1].StreamFormat == VideoStreamFormats.Mpeg4) {
                    created.StreamProviderTypes[ChannelStreamTypes.ExtraStream] = typeof(Mpeg4FrameProvider);
                }
            }            
			return created;
		};
		
   		// The device type is registered first, and its three stream formats follow, each keyed by
   		// the same DeviceTypeId.
   		host.RegisterDevType(regInfo);
  		
		//Поддерживаемые способы передачи данных.

        //Регистрируем JPEG
  		MediaStream_RegInfo streamInfo= new MediaStream_RegInfo();
  		streamInfo.DeviceTypeGuid= new Guid(DeviceTypeId);
		
	  	streamInfo.StreamFormat= VideoStreamFormats.Jpeg;
	  	streamInfo.ConnectionType= NetworkConnectionTypes.Http;  		
  		// Each format is registered over HTTP and allows both the primary stream and the extra
  		// stream.
  		streamInfo.Capabilities.SupportedStreamTypes= ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        // Only the JPEG registration names a frame-rate extra parameter; the MPEG-4 and H.264
        // registrations get two-element arrays holding default entries.
        streamInfo.Capabilities.SupportedExtraParameters = new[] { DeviceParameters.MacroscopMpeg4_FrameRate, DeviceParameters.MacroscopMpeg4_FrameRate };
        streamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

        host.RegisterMediaStreamInfo(streamInfo);
		
	  	//Регистрируем MPEG4
  		streamInfo= new MediaStream_RegInfo();
  		streamInfo.DeviceTypeGuid= new Guid(DeviceTypeId);
		
	  	streamInfo.StreamFormat= VideoStreamFormats.Mpeg4;
	  	streamInfo.ConnectionType= NetworkConnectionTypes.Http;  		
  		streamInfo.Capabilities.SupportedStreamTypes= ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        streamInfo.Capabilities.SupportedExtraParameters= new DeviceParameters[2];
  		streamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
  		host.RegisterMediaStreamInfo(streamInfo);
  		
	  	//Регистрируем H264
  		streamInfo= new MediaStream_RegInfo();
  		streamInfo.DeviceTypeGuid= new Guid(DeviceTypeId);
		
	  	streamInfo.StreamFormat= VideoStreamFormats.H264;
	  	streamInfo.ConnectionType= NetworkConnectionTypes.Http;  		
  		streamInfo.Capabilities.SupportedStreamTypes= ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        streamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        streamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
  		host.RegisterMediaStreamInfo(streamInfo);
    }
}
