/*
 * Registers one camera model with the host. The static constructor maps a device type GUID to its
 * model name and passes each entry to DeviceTypeRegistry. Initialize gives the host's camera log
 * manager to ErrorLogger, and then Register describes the device type and its H264-over-HTTP media
 * stream. The device type's factory builds a CameraService with HttpPtzController for PTZ and
 * MotionPollingStream for detector events. When the first sub-stream is H264, it also sets Frames
 * and Meta to CameraSettingsStream.
 */
using System;
using Gardalor.IpDevices;
using Gardalor.IpDevices.MediaStreaming;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using System.Collections.Generic;

public class MacroscopPlugin3 : Gardalor.IPlugin
{
    public const string DeviceTypeGuidText = "B39736F4-A22E-4807-8EC0-F186BEDA9DF9";
    public const string BrandName = "Truen";

    public static Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string>();
    static MacroscopPlugin3()
    {
        ModelNames.Add(new Guid(DeviceTypeGuidText), "TCAM-(xxx, xxxx)");

        // Looping over a copy of the keys keeps the enumeration valid if registration changes
        // ModelNames.
        var keys = new List<Guid>(ModelNames.Keys);
        foreach (var key in keys)
        {
            DeviceTypeRegistry.RegisterModel(key, ModelNames[key]);
        }
    }

    public Guid Id
    {
        get { return new Guid("DE3465FE-3042-4979-8CBB-55C3FE3B4BAE"); }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string Manufacturer
    {
        get { return "Macroscop"; }
    }

    public void Initialize(Gardalor.IPluginHost host)
    {
        ErrorLogger.CamerasLogManager = host.GetCamerasLogManager();
        Register(host);
    }

    private void Register(Gardalor.IPluginHost host)
    {
        var devReg = new DevType_RegInfo();
        devReg.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        // This lookup relies on the static constructor having added the GUID. The language runs
        // that constructor before ModelNames is first used, and a missing key would throw
        // KeyNotFoundException.
        devReg.DevTypeModelName = ModelNames[devReg.DeviceTypeGuid];
        devReg.DevTypeBrandName = BrandName;
        devReg.Capabilities = DevType_Capabilities.HasPtz | DevType_Capabilities.HasMic | DevType_Capabilities.Has1Sensor | DevType_Capabilities.HasAutoDiag;
        devReg.ExternalNetworkPortDescriptors = new System.Collections.Generic.List<ExternalNetworkPortDescriptor> { PortDescriptors.HttpPortDescriptor };
        devReg.GetCameraService = (conParam, subParams) =>
        {
            var cam = new CameraService(conParam, subParams);
            
            cam.PtzService = new HttpPtzController(conParam.Address, conParam.Login, conParam.Password);
            cam.StreamClasses[ChannelStreamTypes.DetectorEvents] = typeof(MotionPollingStream);
            // Only the first sub-stream's format decides the stream classes; for other formats,
            // Frames and Meta are not assigned here.
            if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                cam.StreamClasses[ChannelStreamTypes.Frames] = typeof(CameraSettingsStream);
                cam.StreamClasses[ChannelStreamTypes.Meta] = typeof(CameraSettingsStream);
            }
          
            return cam;
        };
        devReg.SetDeviceParameters = (conParams, subParams) =>
            {
                if (subParams.StreamFormat == VideoStreamFormats.H264)
                {
                    CameraSettingsStream.SetCameraSettings(conParams, subParams);
                }
                // Returns true for every format, including those for which nothing is sent to the
                // camera.
                return true;
            };
        host.RegisterDevType(devReg);


        // необходимо указать доступные потоки
        var mediaStreamInfo = new MediaStream_RegInfo();
        mediaStreamInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        mediaStreamInfo.StreamFormat = VideoStreamFormats.H264;
        mediaStreamInfo.ConnectionType = NetworkConnectionTypes.Http;
        mediaStreamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Frames | ChannelStreamTypes.DetectorEvents | ChannelStreamTypes.Meta;
        // An array of two elements, each holding the enum's default value.
        mediaStreamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];

        // The first entry allows resolution and frame rate customization, and the second allows
        // none.
        mediaStreamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[]
            { 
                DeviceParameters.AllowResolutionCustomization | DeviceParameters.AllowFrameRateCustomization,
                DeviceParameters.None 
            };
        host.RegisterMediaStreamInfo(mediaStreamInfo);
    }
}
