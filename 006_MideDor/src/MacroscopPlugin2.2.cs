/*
 * Registers one device type with the host, including its model name, brand, PTZ and light
 * capabilities, a TCP port descriptor and a factory for camera services. The static constructor
 * fills ModelNames and registers each model before any instance exists, so the later lookup by
 * device GUID finds an entry. The host calls Initialize, which registers the device type and then
 * two RTSP media formats, MJPEG and H.264, each offering the Slave1 and Slave2 stream types.
 */
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

public class MacroscopPlugin2 : IPlugin
{
    public const string DeviceTypeGuidText = "70D55B5C-EF96-4B78-AC49-961F27D02F13";
    public const string BrandName = "BCSEE";
    public static Dictionary<System.Guid, string> ModelNames;
    
    void RegisterDeviceTypes(IPluginHost host)
    {
        var regInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo
                          {
                              DeviceTypeGuid = new System.Guid(DeviceTypeGuidText),
                          };
        // Throws KeyNotFoundException if the static constructor did not add this GUID.
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;
        regInfo.Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.AntiFlickerLegacySupported |
                               Gardalor.IpDevices.Registration.DevType_Capabilities.LightControlSupports |
                               Gardalor.IpDevices.Registration.DevType_Capabilities.PtzSupportsCommon;
        
        regInfo.ExternalNetworkPortDescriptors =
            new List<ExternalNetworkPortDescriptor>
            {
                PortDescriptors.TcpPort,
            };

        // Invoked per camera; PTZ commands go to a PtzController3 bound to the same connection
        // parameters.
        regInfo.GetCameraService = (conParam, subParams) =>
        {
			var answer = new CameraService(conParam, subParams)
			{
				CameraServiceFactory = new PtzController3(conParam),
			};

            answer.StreamClasses[ChannelStreamTypes.Slave1] = typeof(BoschStreamSource);
            answer.StreamClasses[ChannelStreamTypes.SoundSlave1] = typeof(BoschStreamSource);

            // Second video and sound streams are mapped only when there are exactly two sub-stream
            // parameter sets; with one, only Slave1 and SoundSlave1 are set.
            if (subParams.Length == 2)
            {
                answer.StreamClasses[ChannelStreamTypes.Slave2] = typeof(BoschStreamSource);
                answer.StreamClasses[ChannelStreamTypes.SoundSlave2] = typeof(BoschStreamSource);
            }
            return answer;
        };
		
        host.RegisterDevType(regInfo);

        var streamInfo = new Gardalor.IpDevices.Registration.MediaStream_RegInfo
        {
            DeviceTypeGuid = new System.Guid(DeviceTypeGuidText),
            StreamFormat = Gardalor.Config.VideoStreamFormats.Mjpeg,
            ConnectionType = NetworkConnectionTypes.Rtsp,
        };
        streamInfo.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.Slave1 | ChannelStreamTypes.Slave2;
        host.RegisterMediaStreamInfo(streamInfo);

        var h264Info = new Gardalor.IpDevices.Registration.MediaStream_RegInfo
        {
            DeviceTypeGuid = new System.Guid(DeviceTypeGuidText),
            StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Rtsp,
        };
        h264Info.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.Slave1 | ChannelStreamTypes.Slave2;
        host.RegisterMediaStreamInfo(h264Info);
    }

    static MacroscopPlugin2()
    {
        ModelNames = new Dictionary<System.Guid, string>();
		ModelNames.Add(new System.Guid(DeviceTypeGuidText), "BP10X-S70E"); 
		foreach (System.Guid deviceTypeGuid in ModelNames.Keys)
		{
			DeviceTypeRegistry.RegisterModel(deviceTypeGuid, ModelNames[deviceTypeGuid]);
		}
	}
	
	public System.Guid Id
    {
        // Parsed from a constant on each access, so the value is always the same.
        get { return new System.Guid("C03DCD30-A826-4C08-910B-D9D3D5FC6D20"); }
    }
    public string Name
    {
        get { return BrandName; }
    }
    public string VendorName
    {
        get { return "Macroscop"; }
    }

    /// <summary>
    /// Entry point from the host; all registration happens in RegisterDeviceTypes.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        RegisterDeviceTypes(host);
    }
}
