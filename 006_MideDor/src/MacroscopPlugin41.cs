/*
 * Registers one PTZ camera device type with the plugin host, listing its streams, ports, sound
 * codec, archive speeds and on-device storage, then registers its RTSP media formats and stream
 * types under the same GUID. The static constructor fills ModelNames first, so the GUID lookup
 * during registration finds the model name. A factory delegate kept in the registration builds a
 * CameraService per camera and maps each channel stream type to the substream class that serves
 * it.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Gardalor.IpDevices.ArchivePlayback;
using Gardalor.IpDevices.Configuration;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using MideDor.DevCon.iTech.Models.iTech_IPe_PTZ.Detection;
// A Caldabex 6xxx (it lists the 34567 detection port, its archive is the DVRIP one): its drivers are the built Caldabex
// Alert type's, as in ITechPlugin (the iTech IPe-x).
using iTech_IPe_PTZ_DetectionSubStream = MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection.Caldabex_6xxx_DetectionSubStream;
using iTech_IPe_PTZ_MediaSourceSubStream = DefaultSubStream;

public class MacroscopPlugin41 : IPlugin
{
    public Guid Id
    {
        get { return new Guid("BA902F1D-C4AC-46E3-B69B-A0C90F786C95"); }
    }

    public string Name
    {
        get { return deviceBrand; }
    }
    public string Vendor
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        // Done first so the log manager is in place before any device type is registered.
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterDeviceType(host);
    }

    void RegisterDeviceType(IPluginHost host)
    {
        var devTypeRegInfo = new DevType_RegInfo()
        {
            DeviceTypeGuid = new Guid(DeviceTypeGuidText)
        };
        // Throws KeyNotFoundException if this GUID was not added by the static constructor.
        devTypeRegInfo.DevTypeModelName = ModelNames[devTypeRegInfo.DeviceTypeGuid];
        devTypeRegInfo.DevTypeBrandName = deviceBrand;
        devTypeRegInfo.Capabilities = DevType_Capabilities.PTZ |
                                      DevType_Capabilities.Video |
                                      DevType_Capabilities.OutputSound;
        devTypeRegInfo.StorageType = DeviceStorageType.OnDevice;
        devTypeRegInfo.ArchivePlaybackSpeeds = ArchiveSubStream4.SpeedSteps;
        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
                                                            {
                                                                NetworkPortCatalog.DefaultPortDescriptor,
                                                                CaldabexAlertPlugin.CaldabexPortDescriptor
                                                            };
        devTypeRegInfo.SupportedOutputSoundCodec = new G711AOutputSoundCodec(320);
        // The host calls this factory per camera; each call builds a new CameraService with its
        // own archive provider from the same connection parameters.
        devTypeRegInfo.GetCameraService = (conParam, subParams) =>
        {
            var dev = new CameraService(conParam, subParams)
            {
                ArchiveProvider = new ArchiveFragmentProvider11(conParam)
            };
            // The motion detection stream is served by the Caldabex detection substream aliased
            // above.
            dev.StreamClasses[ChannelStreamTypes.MdStream] = typeof(iTech_IPe_PTZ_DetectionSubStream);
            dev.StreamClasses[ChannelStreamTypes.MdStream] = typeof(iTech_IPe_PTZ_DetectionSubStream);
            dev.StreamClasses[ChannelStreamTypes.MdStream] = typeof(iTech_IPe_PTZ_DetectionSubStream);

            // MJPEG and primary video both use the default media source substream.
            dev.StreamClasses[ChannelStreamTypes.Mjpeg] = typeof(iTech_IPe_PTZ_MediaSourceSubStream);
            dev.StreamClasses[ChannelStreamTypes.Primary] = typeof(iTech_IPe_PTZ_MediaSourceSubStream);

            // Both archive streams play through ArchiveSubStream4, whose SpeedSteps were also
            // advertised as the playback speeds.
            dev.StreamClasses[ChannelStreamTypes.PrimaryArchive] = typeof(ArchiveSubStream4);
            dev.StreamClasses[ChannelStreamTypes.SecondaryArchive] = typeof(ArchiveSubStream4);

            // Extra and secondary MJPEG streams are mapped only when exactly two sub-stream
            // parameter sets are passed; with one or three, the camera gets only the streams
            // mapped above.
            if (subParams.Length == 2)
            {
                dev.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(iTech_IPe_PTZ_MediaSourceSubStream);
                dev.StreamClasses[ChannelStreamTypes.MjpegSecondary] = typeof(iTech_IPe_PTZ_MediaSourceSubStream);
            }
            return dev;
        };
        host.RegisterDevType(devTypeRegInfo);

        var mediaRegInfo = new MediaStream_RegInfo
                           {
                               ConnectionType = NetworkConnectionTypes.RtspRtpUdp | NetworkConnectionTypes.RtspMulticast,
                               DeviceTypeGuid = devTypeRegInfo.DeviceTypeGuid,
                               StreamFormat = VideoStreamFormats.H264 | VideoStreamFormats.MJpeg
                           };
        mediaRegInfo.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.Primary |
            ChannelStreamTypes.Mjpeg |
            ChannelStreamTypes.ExtraStream |
            ChannelStreamTypes.MdStream |
            ChannelStreamTypes.MdStream |
            ChannelStreamTypes.MdStream |
            ChannelStreamTypes.PrimaryArchive |
            ChannelStreamTypes.SecondaryArchive;
        host.RegisterMediaStreamInfo(mediaRegInfo);
    }

    #region Fields

    public const string DeviceTypeGuidText = "02B25496-82AD-47D4-B453-9F55302AB1AF";

    public const string deviceBrand = "EDS";

    /// <summary>
    /// Maps device-type GUID to model name; it is public and mutable, and is read by
    /// RegisterDeviceType and the static constructor.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string>();

    #endregion Fields

    /// <summary>
    /// Runs once before the class is first used, so ModelNames is filled before Initialize can look
    /// it up.
    /// </summary>
    static MacroscopPlugin41()
    {
        ModelNames.Add(new Guid(DeviceTypeGuidText), "EVDA");
        foreach (var devTypeGuid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(devTypeGuid, ModelNames[devTypeGuid]);
        }
    }
}
