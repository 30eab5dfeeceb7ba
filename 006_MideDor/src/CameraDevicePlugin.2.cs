/*
 * Registers one camera model with the host as a plugin. A static constructor records the model
 * name under a fixed device GUID. Initialize sets the host's logger and then registers the device
 * type and its three RTSP stream formats. The device-type registration carries two callbacks for
 * the host: one builds a CamUnic_Rtsp service and picks a handler type per substream from its
 * format, and the other forwards camera settings to the handler matching a format.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Basic;
using Basic.Imaging;
using Basic.Net;
using Basic.Device;
using Basic.Device.Ptz.Enums;
using Basic.Utils.Network;

using Gardalor;
using Gardalor.IpDevices;
using Gardalor.Config;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;



    public class CameraDevicePlugin : IPlugin
    {
        public const string DeviceGuidText = "F149B57C-424E-4490-A4EC-D645D52B646C";

        public const string BrandName = "Unic";

        /// <summary>
        /// Maps device GUID to model name. The static constructor fills it once and
        /// RegisterPTZDevice reads it back, so the key used there must be built from the same
        /// DeviceGuidText.
        /// </summary>
        public static Dictionary<Guid, string> _ModelName = new Dictionary<Guid, string>();
        /// <summary>
        /// Runs once before the type's first use, and each entry added here is also registered with
        /// DeviceTypeRegistry.
        /// </summary>
        static CameraDevicePlugin()
        {
            _ModelName.Add(new Guid(DeviceGuidText), "UIP-250HD");
            foreach (Guid id in _ModelName.Keys)
            {
                DeviceTypeRegistry.RegisterModel(id, _ModelName[id]);
            }
        }

        public Guid Id
        {
            // Builds a new Guid on each read, but from constant text, so every read compares
            // equal.
            get { return new Guid("FDEEC569-7564-4B0E-928C-99645B5E2647"); }
        }
        public string Name
        {
            get { return BrandName; }
        }

        public string ProductName
        {
            get { return "LtvGorizont"; }
        }

       public void Initialize(IPluginHost host)
        {

            // The logger is assigned before registration begins.
            Logger.Log = host.GetCamerasLogManager();
            RegisterPTZDevice(host);
        }


       private void RegisterPTZDevice(IPluginHost host)
       {
           DevType_RegInfo info = new DevType_RegInfo();
           info.DeviceTypeGuid = new Guid(DeviceGuidText);
           info.DevTypeModelName = _ModelName[info.DeviceTypeGuid];
           info.DevTypeBrandName = BrandName;
           info.Capabilities = DevType_Capabilities.RTSP | DevType_Capabilities.PTZ;
           // The first substream's format sets the Secondary entry of DicOfTypes, and the second
           // sets Primary only when exactly two substreams are passed. MPEG4 maps to
           // VideoFormatOneStream, H264 to VideoFormatTwoStream and MJPEG to
           // VideoFormatThreeStream. Other formats leave the entry untouched, and an empty array
           // throws on subParams[0].
           info.GetCameraService = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
           {
               CamUnic_Rtsp camService = new CamUnic_Rtsp(conParam, subParams);
   
                   if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
                   {
                       camService.DicOfTypes[ChannelStreamTypes.Secondary] = typeof(VideoFormatOneStream);
                   }
                   else if(subParams[0].StreamFormat == VideoStreamFormats.H264)
                   {
                       camService.DicOfTypes[ChannelStreamTypes.Secondary] = typeof(VideoFormatTwoStream);
                   }
                   else if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
                   {
                       camService.DicOfTypes[ChannelStreamTypes.Secondary] = typeof(VideoFormatThreeStream);
                   }
                   if (subParams.Length == 2)
                   {
                       if (subParams[1].StreamFormat == VideoStreamFormats.MPEG4)
                       {
                           camService.DicOfTypes[ChannelStreamTypes.Primary] = typeof(VideoFormatOneStream);
                       }
                       else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                       {
                           camService.DicOfTypes[ChannelStreamTypes.Primary] = typeof(VideoFormatTwoStream);
                       }
                       else if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                       {
                           camService.DicOfTypes[ChannelStreamTypes.Primary] = typeof(VideoFormatThreeStream);
                       }
                   }
               
               return camService;
           };
           // Dispatches to the static SetCameraSettings of the class matching the format. It
           // returns true in every case, including formats that match no branch.
           info.SetDeviceParameters = (ConnectionParameters conParams, SubStreamParameters subParams) =>
           {
               if (subParams.StreamFormat == VideoStreamFormats.MPEG4)
               {
                   VideoFormatOneStream.SetCameraSettings(conParams, subParams);
               }
               else if (subParams.StreamFormat == VideoStreamFormats.H264)
               {
                   VideoFormatTwoStream.SetCameraSettings(conParams, subParams);
               }
               else if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
               {
                   VideoFormatThreeStream.SetCameraSettings(conParams, subParams);
               }
               return true;
           };
           host.RegisterDevType(info);

            // Three stream registrations follow, identical except for StreamFormat, one for each
            // format the GetCameraService callback maps.
            MediaStream_RegInfo streamInfo = new MediaStream_RegInfo();
            streamInfo.DeviceTypeGuid = new Guid(DeviceGuidText);
            streamInfo.StreamFormat = VideoStreamFormats.MPEG4;
            streamInfo.ConnectionType = NetworkConnectionTypes.RTSP;
            streamInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Secondary;
            // Both parameter arrays get two elements left at their default values.
            streamInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
            streamInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
            host.RegisterMediaStreamInfo(streamInfo);

            MediaStream_RegInfo streamInfo1 = new MediaStream_RegInfo();
            streamInfo1.DeviceTypeGuid = new Guid(DeviceGuidText);
            streamInfo1.StreamFormat = VideoStreamFormats.H264;
            streamInfo1.ConnectionType = NetworkConnectionTypes.RTSP;
            streamInfo1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Secondary;
            streamInfo1.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
            streamInfo1.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
            host.RegisterMediaStreamInfo(streamInfo1);

            MediaStream_RegInfo streamInfo2 = new MediaStream_RegInfo();
            streamInfo2.DeviceTypeGuid = new Guid(DeviceGuidText);
            streamInfo2.StreamFormat = VideoStreamFormats.MJPEG;
            streamInfo2.ConnectionType = NetworkConnectionTypes.RTSP;
            streamInfo2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Secondary;
            streamInfo2.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
            streamInfo2.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
            host.RegisterMediaStreamInfo(streamInfo2);
        }
    }
