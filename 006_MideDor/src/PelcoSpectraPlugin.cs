/*
 * Registers two Pelco camera types with the host: the IPSXME036-2X and the Spectra IV IP. The
 * static constructor fills ModelNames and registers both models before any instance member runs,
 * so the Register methods can look names up by type ID. Each Register method builds a device-type
 * record and registers one or more media-stream descriptions under the same ID. The Spectra type
 * gets its own PTZ driver and an MJPEG stream over HTTP. The IPSXME type gets the Pelco PTZ camera
 * driver, one or two extra MJPEG stream classes, and three stream formats over the Omny
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
// The IPSXME type's PTZ driver is that model's PelcoPtzCamera; its stream the Spectra's on the same Omny web interface
// (its PHPSESSID login): the /jpeg stream MjpegVideoStream.
using PtzDriverIpSxme = PelcoPtzCamera;
using IpSxmeStream = MjpegVideoStream;

/// <summary>
/// Плагин IP камеры IPSXME036-2X.
/// </summary>
public class PelcoSpectraPlugin : IPlugin
{
    /// <summary>
    /// Parsed with new Guid wherever it is used, both as the ModelNames key and in each
    /// registration record.
    /// </summary>
    public const string MacroscopTypeId = "EE64574C-CB30-4BCC-993B-7014AE3EB09D";
    public const string SpectraTypeId = "A84548CA-5F3F-4E85-BDF0-B20F7E251A56";

    public const string Vendor = "Pelco";

    /// <summary>
    /// Filled only by the static constructor; both Register methods index it and would throw
    /// KeyNotFoundException for an ID it lacks.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;

    public Guid PluginId
    {
        // Parsed from a constant each call, so every instance reports the same ID.
        get { return new Guid("1FB42FD2-4BCF-42D2-80D8-324880EB3137"); }
    }

    Guid IPlugin.Id
    {
        get { return this.PluginId; }
    }

    public string Name => Vendor;
    public string SoftwareName => "Macroscop";

    public void Initialize(IPluginHost host)
    {
        // The IPSXME type is registered first and Spectra second; each call registers its device
        // type and then its stream formats.
        RegisterIp360(host);
        RegisterDevice(host);
    }

    //// --- Spectra IV IP
    private static void RegisterDevice(IPluginHost host)
    {
        // No discovery kit is set here, unlike the IPSXME registration.
        var devRegistration = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(SpectraTypeId),
            DevTypeModelName = ModelNames[new Guid(SpectraTypeId)],
            DevTypeBrandName = Vendor,
            Capabilities = DevType_Capabilities.Ptz |
                           DevType_Capabilities.PresetsSupport,
            GetCameraService = (conParam, subParams) =>
            {
                // The factory runs once per camera, so each camera gets its own CameraService and
                // PtzDriverIp.
                var camService =
                    new CameraService(conParam, subParams)
                    {
                        PtzService = new PtzDriverIp(conParam)
                    };

                // Only ExtraStream gets a stream class, matching the single stream type declared
                // in the media-stream record below.
                camService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(MjpegVideoStream);

                return camService;
            }
        };

        host.RegisterDevType(devRegistration);

        // Declares MJPEG over HTTP for ExtraStream only, which is the stream MjpegVideoStream
        // serves.
        var mre = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(SpectraTypeId),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Http
        };
        mre.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream;

        host.RegisterMediaStreamInfo(mre);
    }

    //// --- IPSXME036-2X
    private static void RegisterIp360(IPluginHost host)
    {
        var devRegistration = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(MacroscopTypeId),
        };
        // Looks the name up by the Guid just set, which gives the IPSXME entry added in the static
        // constructor.
        devRegistration.DevTypeModelName = ModelNames[devRegistration.DeviceTypeGuid];
        devRegistration.DevTypeBrandName = Vendor;

        devRegistration.GetDiscoveryKit = () =>
        {
            DiscoveryKit kit = new DiscoveryKit();
            kit.AuthInformation = new NetworkCredential("admin", "admin");

            return kit;
        };

        devRegistration.Capabilities = DevType_Capabilities.Ptz |
                           DevType_Capabilities.PresetsSupport |
                           DevType_Capabilities.DeviceParamsSupport |
                           DevType_Capabilities.Audio;
        // The device exposes one network port, the catalog's default descriptor.
        devRegistration.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };

        devRegistration.GetCameraService = (conParam, subParams) =>
        {
            var camService =
                new CameraService(conParam, subParams)
                {
                    PtzService = new PtzDriverIpSxme(conParam)
                };

            // Both extra streams use the same class and differ only in the sub-stream parameters
            // each instance receives.
            camService.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(IpSxmeStream);
            // A second stream class is mapped only when there are exactly two sub-stream parameter
            // sets. With one set, or with three, only ExtraStream is mapped.
            if (subParams.Length == 2)
            {
                camService.StreamClasses[ChannelStreamTypes.Extra2Stream] = typeof(IpSxmeStream);
            }

            return camService;
        };

        host.RegisterDevType(devRegistration);

        // Первый
        var mre = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(MacroscopTypeId),
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.Omny
        };
        // The three records for this type differ only in stream format, and each allows both extra
        // streams.
        mre.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Extra2Stream;

        host.RegisterMediaStreamInfo(mre);

        // Второй
        var mre2 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(MacroscopTypeId),
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.Omny
        };
        mre2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Extra2Stream;

        host.RegisterMediaStreamInfo(mre2);

        // Четвертый
        var mre4 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(MacroscopTypeId),
            StreamFormat = VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.Omny
        };
        mre4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Extra2Stream;

        host.RegisterMediaStreamInfo(mre4);
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so the two type IDs must stay distinct.
    /// </summary>
    static PelcoSpectraPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(MacroscopTypeId), "IPSXME036-2X");
        ModelNames.Add(new Guid(SpectraTypeId), "Spectra IV IP");

        foreach (var key in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(key, ModelNames[key]);
        }
    }
}
