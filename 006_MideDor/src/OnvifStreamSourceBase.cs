/*
 * Connects to an ONVIF device and records where its media, PTZ, imaging and event services live,
 * as the shared base for stream sources. The constructor builds the device address, port and path
 * from the connection parameters and creates the client factory and request executor that all
 * later calls go through. Subclasses call InitializeDevice first. It reads the device clock into
 * the factory's security settings, loads the capabilities into DeviceCapabilities and copies each
 * service path into Session.Addresses. SelectChannelProfiles then picks the media profiles for the
 * configured channel.
 */
using System;
using System.Linq;
using Basic.Utils.Network;
using MideDor.OnvifDeviceManagment;
using MideDor.DevCon.Onvif.Core;
using MideDor.DevCon.Onvif.Exceptions;
using DateTime = MideDor.OnvifDeviceManagment.DateTime;
using Profile = MideDor.OnvifMedia.Profile;

internal abstract class OnvifStreamSourceBase
{
    protected string EndpointText;
    /// <summary>
    /// Connection settings from the caller; the port, address, credentials and channel number are
    /// all read from here.
    /// </summary>
    protected Gardalor.RealTimeFrameProviding.ConnectionParameters ConParams;
    /// <summary>
    /// One or two sub-stream entries; index 1 is the alternative stream's entry when present.
    /// </summary>
    private readonly Gardalor.RealTimeFrameProviding.SubStreamParameters[] _subParams;
    private readonly bool _isAlternativeStream;

    protected Capabilities DeviceCapabilities;
    protected bool EventsSupported;

    public readonly DeviceEndpoints Endpoints;
    protected readonly OnvifClientFactory Session;
    protected OnvifRequestExecutor CommandRunner;

    public bool HasEvents => EventsSupported;

    protected OnvifStreamSourceBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams, bool isAlternativeStream, bool isUsingOnlyExternalPort)
    {
        ConParams = conParams;
        _subParams = subParams;
        _isAlternativeStream = isAlternativeStream;
        string sAddress = NetworkAddressHelper.GetAddressPart(ConParams.Address, AddressPart.Address, ConParams.Address);
        // Without the only-external flag, an externally defined mapping of port 80 wins over the
        // helper's port. With the flag, the stored value is used even when it is not marked as
        // externally defined.
        int iPort;
        if (!isUsingOnlyExternalPort)
        {
            if (conParams.ExternalNetworkPortStorage[80].IsExternallyDefined)
            {
                iPort = conParams.ExternalNetworkPortStorage[80].PortValue;
            }
            else
            {
                iPort = CameraConnectionHelper.GetNetworkPort(ConParams, 80);
            }
        }
        else
        {
            iPort = conParams.ExternalNetworkPortStorage[80].PortValue;
        }
        string sTcpAddress = NetworkAddressHelper.GetAddressPart(ConParams.Address, AddressPart.Path, string.Empty);
        // For example, address "cam", port 8080 and path "/onvif/device_service" give
        // "cam:8080:/onvif/device_service".
        string urlTcpControl = string.Format("{0}:{1}:{2}", sAddress, iPort, sTcpAddress);
        EndpointText = urlTcpControl;
        Endpoints = new DeviceEndpoints(sAddress, iPort) { DevicePath = sTcpAddress };
        Session = new OnvifClientFactory(Endpoints, new OnvifSecurity(CameraConnectionHelper.GetCredential(conParams), SecurityPasswordType.Digest));
        CommandRunner = new OnvifRequestExecutor(Session, urlTcpControl, ConParams.Address);
    }

    /// <summary>
    /// With a single sub-stream entry, an alternative stream falls back to entry 0,
    /// as OtherSubStreamParameters does in that case.
    /// </summary>
    protected Gardalor.RealTimeFrameProviding.SubStreamParameters MySubStreamParameters => _isAlternativeStream && _subParams.Length > 1
        ? _subParams[1] 
        : _subParams[0];

    /// <summary>
    /// With two or more entries this returns the entry MySubStreamParameters does not pick, so the
    /// two always differ. Entries past index 1 are never used.
    /// </summary>
    protected Gardalor.RealTimeFrameProviding.SubStreamParameters OtherSubStreamParameters
    {
        get
        {
            if (_subParams.Length == 1) return _subParams[0];
            return _isAlternativeStream ? _subParams[0] : _subParams[1];
        }
    }

    protected bool HasMultipleSubStreams => _subParams.Length > 1;

    protected void InitializeDevice()
    {
        // Records the local UTC moment before any request is sent. LoadSystemDateTime then stores
        // the device clock in the same security object.
        Session.Security.ReferenceTimeUtc = System.DateTime.UtcNow;

        // If the clock cannot be read, device time is set equal to the reference time and
        // initialization goes on with the capabilities and service paths.
        if (!CommandRunner.TryExecute(LoadSystemDateTime))
        {
            Session.Security.DeviceTimeUtc = System.DateTime.UtcNow;
        }

        if (!CommandRunner.TryExecute(LoadCapabilities) || DeviceCapabilities == null)
        {
            throw new OnvifException("Не удалось получить возможности Onvif-устройства");
        }

        string sSequence = DeviceCapabilities.Media.XAddr.Substring(DeviceCapabilities.Media.XAddr.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? "https://".Length : "http://".Length);
        Session.Addresses.MediaPath = NetworkAddressHelper.GetAddressPart(sSequence, AddressPart.Path, sSequence);

        RealTimeStreamingCapabilities realTimeCapabilities = DeviceCapabilities.Media.StreamingCapabilities;
        // A missing RTP over TCP capability is only logged, and initialization goes on. No
        // streaming capabilities at all means no log entry.
        if (realTimeCapabilities != null)
        {
            if (!(realTimeCapabilities.RTP_TCPSpecified && realTimeCapabilities.RTP_TCP)
                && !(realTimeCapabilities.RTP_RTSP_TCPSpecified && realTimeCapabilities.RTP_RTSP_TCP))
            {
                ErrorLogger.Log("Не обнаружена поддержка RTP over TCP");
            }
        }

        // Optional services keep their previous path when the device reports no address for them.
        if (DeviceCapabilities.PTZ != null && (!string.IsNullOrEmpty(DeviceCapabilities.PTZ.XAddr)))
        {
            sSequence = DeviceCapabilities.PTZ.XAddr.Substring(DeviceCapabilities.PTZ.XAddr.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? "https://".Length : "http://".Length);
            Session.Addresses.PtzPath = NetworkAddressHelper.GetAddressPart(sSequence, AddressPart.Path, sSequence);
        }

        if (DeviceCapabilities.Imaging != null && (!string.IsNullOrEmpty(DeviceCapabilities.Imaging.XAddr)))
        {
            sSequence = DeviceCapabilities.Imaging.XAddr.Substring(DeviceCapabilities.Imaging.XAddr.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? "https://".Length : "http://".Length);
            Session.Addresses.ImagingPath = NetworkAddressHelper.GetAddressPart(sSequence, AddressPart.Path, sSequence);
        }

        if (DeviceCapabilities.Events != null && (!string.IsNullOrEmpty(DeviceCapabilities.Events.XAddr)))
        {
            sSequence = DeviceCapabilities.Events.XAddr.Substring(DeviceCapabilities.Events.XAddr.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? "https://".Length : "http://".Length);
            Session.Addresses.EventsPath = NetworkAddressHelper.GetAddressPart(sSequence, AddressPart.Path, sSequence);
            // This is the only place EventsSupported becomes true; HasEvents exposes it.
            EventsSupported = true;
        }
    }

    /// <summary>
    /// Fallback used when the device reply has no UTC time. The device time then equals the local
    /// time, truncated to whole seconds.
    /// </summary>
    private DateTime CreateCurrentUtcDateTime()
    {
        var utcNow = System.DateTime.UtcNow;
        var ret = new DateTime
        {
            Date = new Date { Day = utcNow.Date.Day, Month = utcNow.Date.Month, Year = utcNow.Date.Year },
            Time = new Time { Hour = utcNow.Hour, Minute = utcNow.Minute, Second = utcNow.Second },
        };
        return ret;
    }

    protected System.Collections.Generic.IEnumerable<Profile> SelectChannelProfiles(System.Collections.Generic.IEnumerable<Profile> profiles)
    {
        // ChannelNum is one-based, while the groups are indexed from zero.
        var iChannelId = ConParams.ChannelNum - 1;
        // Profiles without a video source token are dropped. GroupBy keeps the order in which
        // tokens first appear. For tokens A, A, B and ChannelNum 2, index 1 selects the group for
        // B.
        var groups = profiles.Where(x => x.VideoSourceConfiguration != null && !string.IsNullOrEmpty(x.VideoSourceConfiguration.token)).GroupBy(item => item.VideoSourceConfiguration.token);
        // A channel beyond the number of video sources yields an empty sequence instead of an
        // exception.
        if (iChannelId >= groups.Count()) return new Profile[0];
        return groups.ElementAt(iChannelId);
    }

    private void LoadSystemDateTime(OnvifClientFactory factory)
    {
        using (var deviceClient = factory.CreateDeviceClient())
        {
            SystemDateTime sysData = deviceClient.GetSystemDateAndTime();
            DateTime dtUtc = sysData.UTCDateTime ?? CreateCurrentUtcDateTime();
            // Milliseconds are set to zero because the ONVIF time carries whole seconds only.
            factory.Security.DeviceTimeUtc = new System.DateTime(dtUtc.Date.Year, dtUtc.Date.Month, dtUtc.Date.Day, 
                dtUtc.Time.Hour, dtUtc.Time.Minute, dtUtc.Time.Second, 0, DateTimeKind.Utc);
        }
    }

    private void LoadCapabilities(OnvifClientFactory factory)
    {
        using (var deviceClient = factory.CreateDeviceClient())
        {
            // Requests every category so that media, PTZ, imaging, events and device IO come from
            // one call.
            DeviceCapabilities = deviceClient.GetCapabilities(new[] { CapabilityCategory.All });
        }
    }
}
