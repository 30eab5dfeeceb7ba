/*
 * Builds the ONVIF connection for one camera and records which of its ONVIF services can be
 * reached. The constructor derives the device address, port and device path from the connection
 * parameters and creates one client factory with digest credentials, plus a request executor that
 * runs calls against it with retries. LoadCapabilities must run first: it aligns the security time
 * base with the camera clock, fetches the device capabilities and writes each service path into
 * the factory's shared endpoint table. ResolveMedia2Path, FilterProfilesByChannel and
 * GetVideoSources then build on that table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using MideDor.DevCon.Onvif.Core;
using MideDor.DevCon.Onvif.Exceptions;
using MideDor.OnvifDeviceManagment;
using ParsecPlugin.Onvif.Clients;

internal abstract class OnvifCameraBase
{
    protected readonly OnvifClientFactory ClientFactory;

    /// <summary>
    /// When true, GetOnvifPort takes the port from the externally defined port storage rather than
    /// from the address.
    /// </summary>
    protected readonly bool UsingOnlyExternalPort;

    protected ConnectionParameters ConParams;

    protected OnvifRequestExecutor RequestExecutor;
    /// <summary>
    /// Left null until LoadCapabilities fills it; derived classes read it after calling
    /// LoadCapabilities.
    /// </summary>
    protected Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Capabilities DeviceCapabilities;

    private readonly MideDor.DevCon.OnvifEndpoints _endPointReferences;

    /// <summary>
    /// Stays false unless the capabilities report an Events service, in which case it takes that
    /// service's pull-point support flag.
    /// </summary>
    private bool isEventSupported;

    public bool IsEventSupported
    {
        get => isEventSupported;
        private set => isEventSupported = value;
    }

    protected string Endpoint;

    protected OnvifCameraBase(ConnectionParameters conParams, SubStreamParameters[] subParams,
        bool isAlternativeStream, bool isUsingOnlyExternalPort)
    {
        ConParams = conParams;

        UsingOnlyExternalPort = isUsingOnlyExternalPort;

        var address = AddressParser.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
        var port = GetOnvifPort(ConParams, isUsingOnlyExternalPort);
        var ownerAndGroupId = AddressParser.GetAddressPart(conParams.Address, AddressPart.MediaPath, string.Empty);

        Endpoint = $"{address}:{port}/{ownerAndGroupId}";

        // The same endpoint table is handed to the client factory, so the service paths that
        // LoadCapabilities writes later are visible through Addresses.
        _endPointReferences = new MideDor.DevCon.OnvifEndpoints(address, port)
                                  {
                                      DevicePath = ownerAndGroupId
                                  };
        
        var cred = ConnectionParametersExtensions.GetCredential(conParams);
        var messageSecurityFactory = new OnvifSecurity(cred, SecurityPasswordType.Digest);

        ClientFactory = new OnvifClientFactory(_endPointReferences, messageSecurityFactory);
        RequestExecutor = new OnvifRequestExecutor(ClientFactory, Endpoint, ConParams);
    }

    public MideDor.DevCon.OnvifEndpoints Addresses => _endPointReferences;

    /// <summary>
    /// Инициализация доступов к ONVIF-интерфейсам
    /// </summary>
    public virtual void LoadCapabilities()
    {
        // The local and server time bases are set as a pair so that the digest security can allow
        // for the gap between this machine's clock and the camera's clock.
        ClientFactory.Security.LocalTimeBase = DateTime.UtcNow;

        if (!RequestExecutor.ExecuteWithRetry(factory =>
            {
                //посылаем запрос времени вместо дампа, т.к. в системе пользователя время может отличаться от времени delta, что вызовет ошибку на камере
                factory.Security.ServerTimeBase = factory.GetDeviceDateTime();
            }))
        {
            Logger.Warning(
                "Cannot get camera time using ONVIF. Skipping service path requests.");
            // Without the camera time, the server base falls back to the local UTC time, so no
            // clock offset is applied.
            ClientFactory.Security.ServerTimeBase = DateTime.UtcNow;
        }

        if (!RequestExecutor.ExecuteWithRetry(factory =>
            {
                using (var client = factory.CreateDeviceClient(true))
                {
                    DeviceCapabilities = client.GetCapabilities(new[] {CapabilityCategory.All});
                }
            }) || DeviceCapabilities == null)
        {
            // Thrown both when the request fails after retries and when the device returns no
            // capabilities, because every later step reads DeviceCapabilities.
            throw new OnvifException("Не удалось получить возможности Onvif-устройства");
        }

        //инициализация конечных точек
        ClientFactory.Endpoints.MediaPath = ToServicePath(DeviceCapabilities.Media.XAddr);
        var realTimeCapabilities = DeviceCapabilities.Media.StreamingCapabilities;

        // A streaming flag counts only when its "Specified" companion is also true. The warning
        // appears only when streaming capabilities are present and neither RTP-over-TCP mode is
        // supported. It does not stop loading.
        if (realTimeCapabilities != null && (!(realTimeCapabilities.RTP_TCPSpecified && realTimeCapabilities.RTP_TCP) &&
                                             !(realTimeCapabilities.RTP_RTSP_TCPSpecified && realTimeCapabilities.RTP_RTSP_TCP)))
        {
            Logger.Warning("Не обнаружена поддержка RTP over TCP");
        }
        if (!string.IsNullOrEmpty(DeviceCapabilities.PTZ?.XAddr))
        {
            ClientFactory.Endpoints.PtzPath = ToServicePath(DeviceCapabilities.PTZ.XAddr);
        }
        if (!string.IsNullOrEmpty(DeviceCapabilities.Imaging?.XAddr))
        {
            ClientFactory.Endpoints.ImagingPath = ToServicePath(DeviceCapabilities.Imaging.XAddr);
        }
        if (!string.IsNullOrEmpty(DeviceCapabilities.Events?.XAddr))
        {
            ClientFactory.Endpoints.EventsPath = ToServicePath(DeviceCapabilities.Events.XAddr);
            IsEventSupported = DeviceCapabilities.Events.WSPullPointSupport;
        }

        // Without an Extension block the recording, search and replay paths keep whatever values
        // they held before.
        if (DeviceCapabilities.Extension == null)
        {
            return;
        }

        if (!string.IsNullOrEmpty(DeviceCapabilities.Extension.Recording?.XAddr))
        {
            ClientFactory.Endpoints.RecordingPath = ToServicePath(DeviceCapabilities.Extension.Recording.XAddr);
        }
        if (!string.IsNullOrEmpty(DeviceCapabilities.Extension.Search?.XAddr))
        {
            ClientFactory.Endpoints.SearchPath = ToServicePath(DeviceCapabilities.Extension.Search.XAddr);
        }
        if (!string.IsNullOrEmpty(DeviceCapabilities.Extension.Replay?.XAddr))
        {
            ClientFactory.Endpoints.ReplayPath = ToServicePath(DeviceCapabilities.Extension.Replay.XAddr);
        }
    }

    /// <summary>
    /// Depends on LoadCapabilities having set MediaPath, which serves as the fallback.
    /// </summary>
    protected void ResolveMedia2Path()
    {
        // Starts as an empty array, so a request that fails after retries leads to the media1
        // fallback below. The executor's result is not checked here.
        Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Service[] services = new Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.Service[0];
        RequestExecutor.ExecuteWithRetry(b =>
                                             {
                                                 using (var client = b.CreateDeviceClient(true))
                                                 {
                                                     services = client.GetServices(false);
                                                 }
                                             });

        var media2Service =
            services?.FirstOrDefault(service => service.Namespace == "http://www.onvif.org/ver20/media/wsdl");

        if (media2Service == null)
        {
            ClientFactory.Endpoints.Media2Path = ClientFactory.Endpoints.MediaPath;
            Logger.Warning("Failed to get media2 service path, use url for media1");
        }
        else
        {
            var xAddr = media2Service.XAddr;

            ClientFactory.Endpoints.Media2Path = ToServicePath(xAddr);
        }
    }

    /// <summary>
    /// If only the external port is used, or the storage entry under key 80 is marked as externally
    /// defined, that entry's port value wins. Otherwise the port is read from the address, with 80
    /// passed to the helper.
    /// </summary>
    protected static int GetOnvifPort(ConnectionParameters conParams, bool isUsingOnlyExternalPort)
    {
        var definedInConnectionString = isUsingOnlyExternalPort ||
                                        conParams.ExternalNetworkPortStorage[80].IsExternallyDefined;

        return definedInConnectionString
                   ? conParams.ExternalNetworkPortStorage[80].PortValue
                   : ConnectionParametersExtensions.GetNetworkPortFromAddress(conParams, 80);
    }

    protected IEnumerable<Gardalor.ClientServer.Onvif.ServiceReferences.Schema.Profile> FilterProfilesByChannel(IEnumerable<Gardalor.ClientServer.Onvif.ServiceReferences.Schema.Profile> profiles)
    {
        // ChannelNum is 1-based, so channel 2 selects videoSources[1], the second video source.
        var videoSourceIndex = ConParams.ChannelNum - 1;
        var videoSources = GetVideoSources();

        var channelSpecific = new List<Gardalor.ClientServer.Onvif.ServiceReferences.Schema.Profile>();
        // If the device has fewer video sources than the channel number needs, an empty list is
        // returned rather than an exception.
        if (videoSources.Length <= videoSourceIndex)
        {
            return channelSpecific;
        }
        var videoSourceToken = videoSources.ElementAt(videoSourceIndex).token;
        foreach (var profile in profiles)
        {
            // Null profiles and profiles without a video source configuration are skipped by the
            // null-conditional chain.
            if (profile?.VideoSourceConfiguration?.SourceToken == videoSourceToken)
            {
                channelSpecific.Add(profile);
            }
        }

        return channelSpecific;
    }

    protected Gardalor.ClientServer.Onvif.ServiceReferences.Schema.VideoSource[] GetVideoSources()
    {
        Gardalor.ClientServer.Onvif.ServiceReferences.Schema.VideoSource[] videoSources = null;
        if (!RequestExecutor.ExecuteWithRetry(b =>
            {
                using (var client = b.CreateMediaClient())
                {
                    videoSources = client.GetVideoSources();
                }
            }))
        {
            // This is an exception and not an empty result, so a caller such as
            // FilterProfilesByChannel fails when the device cannot be queried.
            throw new OnvifException("Failed to get video sources from device");
        }

        return videoSources;
    }

    private static string ToServicePath(string url)
    {
        var oldUrl = url.Substring(url.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? "https://".Length : "http://".Length);

        var newUrl = AddressParser.GetAddressPart(oldUrl, AddressPart.MediaPath, oldUrl);
        return newUrl;
    }
}
