/*
 * Registers one camera model with the host. A static constructor records the model name in
 * DeviceTypeRegistry. Initialize sets the shared log manager and then registers a device type plus
 * MJPEG and H264 stream descriptions. The device type carries delegates for the host to call:
 * discovery matches the brand name, GetCameraService maps each channel stream type to a provider
 * class chosen by sub-stream format, and SetDeviceParameters forwards settings to the matching
 * provider. All these registrations use the Guid in DeviceGuidText.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.Data;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Basic.Exceptions;
using Basic.Utils;

namespace MideDor
{
    public class MacroscopPlugin17 : IPlugin
    {


        public const string DeviceGuidText = "26209F25-0964-4A77-8003-059C0576F044";

        public const string BrandName = "Corum";

        public static Dictionary<Guid, string> ModelNames;

        /// <summary>
        /// Runs once, before the first instance is created or any static member is used, so
        /// ModelNames is filled before RegisterDeviceTypes reads it. Each Guid in the table is
        /// passed to DeviceTypeRegistry.RegisterModel.
        /// </summary>
        static MacroscopPlugin17()
        {
            ModelNames = new Dictionary<Guid, string>();

            ModelNames.Add(new Guid(DeviceGuidText), "CS-xxx");

            foreach (var deviceGuid in ModelNames.Keys)
            {
                DeviceTypeRegistry.RegisterModel(deviceGuid, ModelNames[deviceGuid]);
            }
        }


        private void RegisterDeviceTypes(IPluginHost pluginHost)
        {
            Gardalor.IpDevices.Registration.DevType_RegInfo devTypeInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo();
            devTypeInfo.GetDiscoveryKit = delegate()
                                    {
                // The brand name is used as an unanchored, case-insensitive pattern, so any string
                // containing Corum in any letter case matches.
                return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), 
                    null, null, RegexVerificationFlags.None);
            };
            devTypeInfo.DeviceTypeGuid = new Guid(DeviceGuidText);
            // The lookup would throw KeyNotFoundException for a Guid missing from ModelNames, and
            // the static constructor adds this one.
            devTypeInfo.DevTypeModelName = ModelNames[devTypeInfo.DeviceTypeGuid];
            devTypeInfo.DevTypeBrandName = BrandName;
            devTypeInfo.Capabilities = DevType_Capabilities.SupportsAudio | DevType_Capabilities.SupportsMotionDetection;
            devTypeInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
            {

                CameraService service = new CameraService(conParam, subParams);

                // Both audio stream types always use MacroscopFrameStream. Video and Motion follow
                // the first sub-stream's format, so a format other than MJPEG or H264 leaves them
                // unmapped. subParams must hold at least one element.
                service._ETcF4EnP6Xeu0RTrjf20ONeEYiG[ChannelStreamTypes.Audio] = typeof(MacroscopFrameStream);
                service._ETcF4EnP6Xeu0RTrjf20ONeEYiG[ChannelStreamTypes.ExtraAudio] = typeof(MacroscopFrameStream);

                if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    service._ETcF4EnP6Xeu0RTrjf20ONeEYiG[ChannelStreamTypes.Video] = typeof(MjpegFrameProvider6);
                    service._ETcF4EnP6Xeu0RTrjf20ONeEYiG[ChannelStreamTypes.Motion] = typeof(MjpegFrameProvider6);
                }
                else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
                {
                    service._ETcF4EnP6Xeu0RTrjf20ONeEYiG[ChannelStreamTypes.Video] = typeof(H264FrameProvider4);
                    service._ETcF4EnP6Xeu0RTrjf20ONeEYiG[ChannelStreamTypes.Motion] = typeof(H264FrameProvider4);
                }

                // The second sub-stream is read only when there are exactly two. Its provider then
                // also takes over Motion, e.g. an MJPEG first stream with an H264 second maps
                // Motion to H264FrameProvider4. If the second format is neither, Motion keeps the
                // first stream's provider.
                if (subParams.Length == 2)
                {
                    if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                    {
                        service._ETcF4EnP6Xeu0RTrjf20ONeEYiG[ChannelStreamTypes.ExtraVideo] = typeof(MjpegFrameProvider6);
                        service._ETcF4EnP6Xeu0RTrjf20ONeEYiG[ChannelStreamTypes.Motion] = typeof(MjpegFrameProvider6);
                    }
                    else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                    {
                        service._ETcF4EnP6Xeu0RTrjf20ONeEYiG[ChannelStreamTypes.ExtraVideo] = typeof(H264FrameProvider4);
                        service._ETcF4EnP6Xeu0RTrjf20ONeEYiG[ChannelStreamTypes.Motion] = typeof(H264FrameProvider4);
                    }
                }

                return service;
            };
            devTypeInfo.SetDeviceParameters = delegate(ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
            {
                // Settings go to the provider that matches the format, other formats are skipped,
                // and the delegate returns true in every case.
                if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
                {
                    MjpegFrameProvider6.SetCameraSettings(conParams, subParams);
                }
                else if (subParams.StreamFormat == VideoStreamFormats.H264)
                {
                    H264FrameProvider4.SetCameraSettings(conParams, subParams);
                }
                return true;
            };
            pluginHost.RegisterDevType(devTypeInfo);


            // The MJPEG and H264 descriptions are identical except for StreamFormat. Each uses
            // HTTP transport and all five stream types, with two-element parameter arrays: no
            // extra parameters, and framerate plus resolution as device parameters.
            Gardalor.IpDevices.Registration.MediaStream_RegInfo mjpegInfo = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
            mjpegInfo.DeviceTypeGuid = new Guid(DeviceGuidText);
            mjpegInfo.StreamFormat = VideoStreamFormats.MJPEG;
            mjpegInfo.ConnectionType = NetworkConnectionTypes.Http;
            mjpegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Audio | ChannelStreamTypes.ExtraAudio
                | ChannelStreamTypes.Video | ChannelStreamTypes.ExtraVideo
                | ChannelStreamTypes.Motion;
            mjpegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[] { DeviceParameters.None, DeviceParameters.None };
            mjpegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.Framerate | DeviceParameters.Resolution,
                DeviceParameters.Framerate | DeviceParameters.Resolution };
            pluginHost.RegisterMediaStreamInfo(mjpegInfo);

            Gardalor.IpDevices.Registration.MediaStream_RegInfo h264Info = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
            h264Info.DeviceTypeGuid = new Guid(DeviceGuidText);
            h264Info.StreamFormat = VideoStreamFormats.H264;
            h264Info.ConnectionType = NetworkConnectionTypes.Http;
            h264Info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Audio | ChannelStreamTypes.ExtraAudio
                | ChannelStreamTypes.Video | ChannelStreamTypes.ExtraVideo
                | ChannelStreamTypes.Motion;
            h264Info.Capabilities.SupportedExtraParameters = new DeviceParameters[] { DeviceParameters.None, DeviceParameters.None };
            h264Info.Capabilities.SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.Framerate | DeviceParameters.Resolution,
                DeviceParameters.Framerate | DeviceParameters.Resolution };
            pluginHost.RegisterMediaStreamInfo(h264Info);
        }

        public Guid Id
        {
            get
            {
                // A new Guid with the same fixed value is built on each read.
                return new Guid("C50D08D4-B4D5-48F5-8F27-8CDCEC600758");
            }
        }

        public string Name
        {
            get { return BrandName; }
        }

        public string VendorName
        {
            get
            {
                return "Macroscop";
            }
        }

        public void Initialize(IPluginHost host)
        {
            // LogFacade.LogManager is a static setting, and it is assigned before
            // RegisterDeviceTypes runs.
            LogFacade.LogManager = host.GetCamerasLogManager();

            RegisterDeviceTypes(host);
        }
    }
}
