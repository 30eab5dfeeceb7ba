/*
 * Registers one camera model with the host: its device type, how it is discovered, which stream
 * class serves it and how its settings are written. The static constructor fills ModelNamesByGuid
 * and registers each entry with DeviceTypeRegistry before any member is used. Initialize installs
 * the log manager and then registers the device type and an MPEG4-over-HTTP media stream
 * description. Both streaming and settings changes are routed to HttpMjpegStream.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;

	public class MicronetPlugin:IPlugin
	{
    public const string DeviceTypeGuidText="12C3CF1B-828E-48C8-AAE8-8B46386A62FB";
    public const string BrandName="Micronet";
    public static Dictionary<Guid,string> ModelNamesByGuid;
    static MicronetPlugin()
    {
        ModelNamesByGuid=new Dictionary<Guid,string>();
        ModelNamesByGuid.Add(new Guid(DeviceTypeGuidText), "SP5510K-V3");
        // Registration walks the dictionary's keys, so adding a model only needs another Add
        // above.
        foreach(Guid guid in ModelNamesByGuid.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid,ModelNamesByGuid[guid]);
        }
    }

    public Guid Id {
        get {
            // A new Guid is built on each call, but its value is always the same.
            return new Guid("97060BCB-2946-438B-AB59-A971F4AAA686");
        }
    }
    public string Name {
        get {
            return BrandName;
        }
    }

    public string
	Vendor {
			get {
				return "Macroscop";
				}
				}

    public void Initialize(IPluginHost host)
    {
        // The log manager is set before RegisterDevice so that it is already in place while
        // registration runs.
        LogFacade.LogManager=host.GetCamerasLogManager();

        RegisterDevice(host);
    }
    private void RegisterDevice(IPluginHost host)
    {
        Gardalor.IpDevices.Registration.DevType_RegInfo devType=new Gardalor.IpDevices.Registration.DevType_RegInfo();
        devType.GetDiscoveryKit=delegate()
        {
            // Matches "Micronet", "Micro net" and "Micro-net" in any letter case, with optional
            // spaces around the hyphen.
            return new OnvifDiscoveryKit(new Regex("Micro\\s*-?\\s*net",RegexOptions.IgnoreCase),null,null,RegexVerificationFlags.None);
        };
        devType.DeviceTypeGuid=new Guid(DeviceTypeGuidText);
        // The lookup uses the same GUID text that the static constructor registered, so the key is
        // always present.
        devType.DevTypeModelName=ModelNamesByGuid[devType.DeviceTypeGuid];
        devType.DevTypeBrandName=BrandName;
        devType.Capabilities=Gardalor.IpDevices.Registration.DevType_Capabilities.Substreams;
        devType.GetCameraService=delegate(ConnectionParameters conParam,SubStreamParameters[] subParams)
        {
            var cs=new CameraService(conParam,subParams);
            // Only the first substream is examined, so subParams must hold at least one element.
            // For any other format, the service keeps its default source types.
            if(subParams[0].StreamFormat==VideoStreamFormats.MPEG4){
                cs.StreamSourceTypes[ChannelStreamTypes.Primary]=typeof(HttpMjpegStream);
            }
            return cs;
        };
		// Settings are written only for MPEG4 substreams, and the delegate returns true whatever
		// the camera answered.
		devType.SetDeviceParameters=delegate(ConnectionParameters conParams,SubStreamParameters subParams){
			if(subParams.StreamFormat==VideoStreamFormats.MPEG4)
			{
				HttpMjpegStream.SetCameraSettings(conParams, subParams);
			}
			return true;
		};

        host.RegisterDevType(devType);
        Gardalor.IpDevices.Registration.MediaStream_RegInfo reg=new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
        reg.DeviceTypeGuid=new Guid(DeviceTypeGuidText);
        reg.StreamFormat=VideoStreamFormats.MPEG4;
        reg.ConnectionType=NetworkConnectionTypes.Http;
        reg.Capabilities.SupportedStreamTypes=ChannelStreamTypes.Primary;
        // Two default-valued entries.
        reg.Capabilities.SupportedExtraParameters=new DeviceParameters[2];
        // The combined flags cover the three settings that SetCameraSettings can write. The second
        // element is a default value.
        reg.Capabilities.SupportedDeviceParameters=new DeviceParameters[]{
            DeviceParameters.MacroscopMpeg4_FrameRate|DeviceParameters.MacroscopMpeg4_Resolution|DeviceParameters.MacroscopMpeg4_CompressionRate,
			default(DeviceParameters)
        }
        ;
        host.RegisterMediaStreamInfo(reg);
    }
  }
