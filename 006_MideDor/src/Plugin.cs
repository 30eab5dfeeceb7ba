/*
 * Registers a camera device type with the plugin host and supplies the stream classes it uses. The
 * static constructor fills the GUID-to-model map and registers each model once, before the type is
 * first used. Initialize then sets up logging and calls RegisterDevices, which builds the
 * device-type registration. That registration holds a discovery kit made of the UDP finder and a
 * regex-based verificator, a camera-service factory that picks stream classes from the sub-stream
 * formats, and two media-stream registrations, one for JPEG over HTTP and one for MPEG-4 over RTP.
 * ArecontVideoStream reads multipart JPEG parts and routes each part to a channel taken from its
 * etag header, while RtspVideoStream only supplies its RTSP URL.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.Discovery;
using Basic.Protocols.RtspRtp;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Basic.Data;
using System.Drawing.Imaging;

public class ArecontPlugin : IPlugin
{
	#region constants
	const string _arecontBrandName = "Arecont Vision";

	const string _arecontGuid = @"F840AC4C-F23B-4fc6-8857-BF0C7332FB31";
	const string _arecontAltGuid = @"301F3A90-9E7B-41E4-9F51-EA6B446217F7";

    /// <summary>
    /// RegisterDevices looks up the model name by the main GUID, so that GUID must be added in the
    /// static constructor or the lookup throws KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<Guid, string> _arecontDevIds = new Dictionary<Guid, string>();

	private static readonly Regex _httpServerIdRegexArecont = new Regex("Arecont", RegexOptions.IgnoreCase);
	/// <summary>
	/// RightToLeft makes the scan start at the end of the text, so when several model-like tokens
	/// are present the match nearest the end is returned.
	/// </summary>
	private static readonly Regex _modelNameRegex = new Regex(@"AV\d\w*", RegexOptions.IgnoreCase | RegexOptions.RightToLeft);
	#endregion

	#region IPlugin interface members

	/// <summary>
	/// A new Guid is built on each call, but it always has the same value, so comparisons by value
	/// stay stable.
	/// </summary>
	public Guid Id { get { return new Guid("6C2CA37A-70D1-4e03-9E59-73AD9FEF9CA5"); } }

	public string Name { get { return _arecontBrandName; } }
	public string VendorName { get { return "Contoso Video"; } }

	public void Initialize(IPluginHost ipAddress)
	{
        LogFacade.LogManager = ipAddress.GetCamerasLogManager();
		RegisterDevices(ipAddress);
	}

	#endregion

	#region device registration

    /// <summary>
    /// This runs once, before the first use of the class, so every model in the map is registered
    /// with DeviceTypeRegistry before Initialize can run.
    /// </summary>
    static ArecontPlugin()
    {
        _arecontDevIds.Add(new Guid(_arecontGuid), @"AVxxxx");

        foreach (Guid devId in _arecontDevIds.Keys)
            DeviceTypeRegistry.RegisterModel(devId, _arecontDevIds[devId]);
    }

    static void RegisterDevices(IPluginHost ipAddress)
    {
        DevType_RegInfo devReg = new DevType_RegInfo() { DeviceTypeGuid = new Guid(_arecontGuid) };
        Guid altGuid = Guid.Parse(_arecontAltGuid);
        // The alternative GUID is listed so that devices stored under it resolve to this same
        // device type.
        devReg.DeviceAlternativeGuids = new[] { altGuid };
        // Each call builds a fresh kit: the finder produces candidates, and the verificator is
        // given the server-identification regex and the model-name regex.
        devReg.GetDiscoveryKit = delegate
        {
            DiscoveryKit kit = new DiscoveryKit();
            kit.AddTools(new ArecontDeviceFinder(), new DeviceVerificator(_httpServerIdRegexArecont, _modelNameRegex, RegexVerificationFlags.None));
            return kit;
        };
        devReg.DevTypeModelName = _arecontDevIds[devReg.DeviceTypeGuid];
        devReg.DevTypeBrandName = _arecontBrandName;

        devReg.Capabilities = DevType_Capabilities.SupportsDetection |
            DevType_Capabilities.SupportedParamsLogin | DevType_Capabilities.SupportedParamsPassword |
            DevType_Capabilities.SupportsPreferredStreamIndex;

        devReg.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };

        devReg.PanoramicModes = new PanoramicMode[] { new PanoramicModeAreaNumber(1) };
	    
	    // The format of the first sub-stream picks the main stream class, and with exactly two
	    // sub-streams the second one fills the still-image slot. For example, [Mpeg4Rtp,
	    // JpegOverHttp] sets MainVideoStream and Control to RtspVideoStream and StillImage to
	    // ArecontVideoStream. Any other format leaves its slot unset, and Detection is always
	    // assigned.
	    devReg.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams) 
        {
            CameraService csd = new CameraService(conParam, subParams);                
            csd.StreamClasses[ChannelStreamTypes.Detection] = typeof(Arecont_DetectionSubStream);

            if (subParams[0].StreamFormat == VideoStreamFormats.JpegOverHttp)
            {
                csd.StreamClasses[ChannelStreamTypes.MainVideoStream] = typeof(ArecontVideoStream);                   
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.Mpeg4Rtp)
            {
                csd.StreamClasses[ChannelStreamTypes.MainVideoStream] = typeof(RtspVideoStream);                    
                csd.StreamClasses[ChannelStreamTypes.Control] = typeof(RtspVideoStream);  
            }

            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.JpegOverHttp)
                {
                    csd.StreamClasses[ChannelStreamTypes.StillImage] = typeof(ArecontVideoStream);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.Mpeg4Rtp)
                {
                    csd.StreamClasses[ChannelStreamTypes.StillImage] = typeof(RtspVideoStream);
                    csd.StreamClasses[ChannelStreamTypes.SubControl] = typeof(RtspVideoStream);
                }
            }
		    return csd; 
        };

	    ipAddress.RegisterDevType(devReg);

       // The two registrations list the stream types each format supports, and only the RTP one
       // lists Control and SubControl, which matches the factory assigning those types only in its
       // RTP branches.
       MediaStream_RegInfo reg;
       
       var media = new MediaStream_RegInfo();
       media.DeviceTypeGuid = new Guid(_arecontGuid);
       media.StreamFormat = VideoStreamFormats.JpegOverHttp;
       media.ConnectionType = NetworkConnectionTypes.TcpPersistent;
       media.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MainVideoStream |
            ChannelStreamTypes.StillImage | ChannelStreamTypes.Detection;
       media.Capabilities.SupportedExtraParameters = new[] { DeviceParameters.FrameRateChangeSupport, DeviceParameters.FrameRateChangeSupport };                    
       reg = media;
       ipAddress.RegisterMediaStreamInfo(reg);
       
       media = new MediaStream_RegInfo();
       media.DeviceTypeGuid = new Guid(_arecontGuid);
       media.StreamFormat = VideoStreamFormats.Mpeg4Rtp;
       // The flags are combined, so RTP may run either interleaved or over UDP.
       media.ConnectionType = NetworkConnectionTypes.Interleaved | NetworkConnectionTypes.Udp;           
       media.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MainVideoStream |
            ChannelStreamTypes.StillImage | ChannelStreamTypes.Control | ChannelStreamTypes.SubControl | ChannelStreamTypes.Detection;
       media.Capabilities.SupportedExtraParameters = new[] { DeviceParameters.FrameRateChangeSupport, DeviceParameters.FrameRateChangeSupport };
       reg = media;

       ipAddress.RegisterMediaStreamInfo(reg);
    }

    #endregion
}

public class ArecontVideoStream : BdrProviderBase
{        
    #region private data

    protected AlarmSession _multipartReq;
    private readonly MediaPathBuilder _conParamBuilder;
    private readonly CameraSettings _embededParams = new FrameBuffer6();
    
    #endregion

    #region constructors

    public ArecontVideoStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _conParamBuilder = new MediaPathBuilder(conParams);            
    }

    #endregion

    #region BdrProviderBase overrides

    /// <summary>
    /// The compression and frame rate are set first, then the media path is built and the HTTP
    /// session is opened with authentication on and the keep-alive mode chosen by the base class.
    /// </summary>
    protected override bool StartStream(System.Threading.CancellationToken token)
    {
        _setCompressionAndFrameRate(80);
        string mediaPath = _conParamBuilder.CreateMediaPath(conParams, subParams);

        ArecontAuthOptions authOptions = new ArecontAuthOptions();
        authOptions.SetAuthEnabled(true);
        _multipartReq = new AlarmSession(ipAddress, port,
            mediaPath, GetDeviceCredential(), ConnectionHelper.IsSecureConnectionEnabled(conParams), authOptions, _getHttpKeepAliveMode());

        _multipartReq.Start();
        return true;
    }

    protected override void ReadLoop(System.Threading.CancellationToken token)
    {
        // Reading continues until cancellation or the end of the embedded stream, and each chunk
        // is passed on with the content type and headers of its own multipart part.
        ChunkReader2 reader = ServiceLocator.Resolve<ChunkReader2>(_streamContext);
        while (!token.IsCancellationRequested && !EmbededMediaStreamEnded)
        {
            ByteDataChunk dataChunk = reader.Read(token);               
            ProcessFrame(dataChunk, reader.GetContentType(), reader.GetCurrentPartHeaders());
        }            
    }

    /// <summary>
    /// This reads sizes from _multipartReq, which is only created in StartStream, so that method
    /// must run before this one.
    /// </summary>
    protected override TransportPattern CreateTransport()
    {
        return new ArecontTransport(_multipartReq.GetReceiveBufferSize(),
            _multipartReq.GetContentLength(), 
            new ArecontRequestHeaders());
    }

    #endregion

    #region private methods

    System.Text.RegularExpressions.Regex _regex = new System.Text.RegularExpressions.Regex(@"\d+", RegexOptions.Compiled);
    /// <summary>
    /// The first run of digits in the etag is taken as a 1-based channel number. For example, an
    /// etag of "cam3" gives index 2, while "0" gives -1 and throws. When there is no etag or it has
    /// no digits, channel 0 is used. Only parts whose content type contains "jpeg" or "image" are
    /// forwarded, and all other parts are dropped.
    /// </summary>
    protected void ProcessFrame(ByteDataChunk bdc, string contentType, Dictionary<string, string> headers)
    {
        int currentChannelIndex = 0;
        
        string eTag;
        if (headers.TryGetValue("etag", out eTag))
        {
            var match = _regex.Match(eTag);
            if (match.Success)
            {
                currentChannelIndex = int.Parse(match.Value) - 1;
                if (currentChannelIndex < 0)
                    throw new IndexOutOfRangeException("channelIndex");
            }
        }

        if (contentType.IndexOf("jpeg", StringComparison.OrdinalIgnoreCase) != -1
            || contentType.IndexOf("image", StringComparison.OrdinalIgnoreCase) != -1)
        {
            var dataTransfererBase = _GetDataTransferer(currentChannelIndex);
            dataTransfererBase.Transfer(bdc, true, _embededParams);
        }
    }

    #endregion
}

public class RtspVideoStream : RtspFrameProvider
{
    #region private data

    private readonly MediaPathBuilder _conParamBuilder;

    #endregion

    #region constructors

    public RtspVideoStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _conParamBuilder = new MediaPathBuilder(conParams);
        // The connection order is limited to RTSP only before any stream starts.
        StreamOptions4.SetConnectionOrder(Basic.Protocols.RtspRtp.Rtsp.RtspProtocolConnectionOrder.RtspOnly);
    }

    #endregion

    #region overrides

    protected override string _GetUrl()
    {
        // The URL is built by the same MediaPathBuilder as the HTTP stream, using the connection
        // parameters and the sub-stream parameters.
        return _conParamBuilder.CreateMediaPath(conParams, subParams);
    }

    protected override int GetChannelIndex()
    {
        // An RTSP stream carries a single channel, so the first channel index is returned.
        return 0;
    }

    #endregion
}
