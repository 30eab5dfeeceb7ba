/*
 * Talks to the camera over its CGI interface and supplies the RTSP media path for a stream device.
 * The first query or request lazily probes the firmware-version path: a parsable version selects
 * the CameraCommands prefixes, and anything else selects LegacyCommands. The same probe result
 * decides whether GetMediaPath returns a fixed /stream1 or /stream2, or asks the camera for its
 * configured path. Every HTTP call here goes through TryGet, which retries through a
 * digest-authenticated page read when the plain request fails with a web error.
 * MidedorSingleIpDevice wraps this client for RTSP on port 554.
 */
using System;
using System.Data;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;

internal class CameraClient
{
    private readonly ConnectionParameters _conParams;
    private readonly SubStreamParameters _subParams;
    private readonly CameraPageClient _authSetuper;
    private readonly Lazy<bool> _isAuthStarted;
    private readonly Lazy<CommandSet> _apiFormAttribute;

    /// <summary>
    /// Captures the quoted value of an ok entry for either rtsp.stream.N.url or rtsp.stream_N.url,
    /// e.g. "rtsp.stream_1.url":["ok","live1"] yields live1.
    /// </summary>
    private static readonly Regex _streamRegex = new Regex("rtsp.stream(_|\\.)\\d\\.url\"\\s*:\\s*\\[\\s*\"ok\"\\s*,\\s*\"(?<mediaPath>[^\"]*)\"\\s*]", RegexOptions.IgnoreCase);
    /// <summary>
    /// One executor is shared by every CameraClient instance.
    /// </summary>
    private static readonly CgiCommandExecutor2 _commandExecutor = new CgiCommandExecutor2(true);

    public CameraClient(ConnectionParameters conParams, SubStreamParameters subParams = null)
    {
        _conParams = conParams;
        _subParams = subParams;
        _authSetuper = new CameraPageClient(conParams);
        // Both lazies use PublicationOnly, so a failed firmware probe is tried again on the next use;
        // threads racing on first use may each run the probe, but only one result is kept.
        _isAuthStarted = new Lazy<bool>(NewAuthStarted, LazyThreadSafetyMode.PublicationOnly);
        _apiFormAttribute = new Lazy<CommandSet>(GetApiFormAttribute, LazyThreadSafetyMode.PublicationOnly);
    }

    public bool HasFirmwareInfo
    {
        get { return _isAuthStarted.Value; }
    }

	private CommandSet ApiFormAttribute
    {
        get { return _apiFormAttribute.Value; }
    }

    #region Public Api (Used in IpDevice)
    
    public OutputSoundCodec CreateSoundCodec()
    {
        var model = GetModelName();

        // GetModelName throws on an empty or unmatched reply, so this throws too. A
        // case-insensitive match of either code selects 512 as the second argument, and any other
        // model gets 1024.
        return model.IndexOf("ISDNO18", StringComparison.InvariantCultureIgnoreCase) != -1 ||
               model.IndexOf("ISDNI10", StringComparison.InvariantCultureIgnoreCase) != -1
                   ? (OutputSoundCodec)new G711UOutputSoundCodec(8000, 512)
                   : new G711UOutputSoundCodec(8000, 1024);
    }

    public string GetModelName()
    {
        string input = SendCameraQuery("system.information.product_name=&system.information.model_name", "ipcamera=test");

        if (string.IsNullOrEmpty(input))
        {
            throw new NoNullAllowedException("LTV-T-SERIES: Incorrect camera response to model name request");
        }

        // Lookarounds leave only the quoted value, and the lazy .*? stops at the first
        // quote-bracket. The first *_name entry in the reply wins, whether it is the product name
        // or the model name.
        var match = Regex.Match(input, "(?<=system\\.information\\.\\w+_name\":\\[\"ok\",\\s*\").*?(?=\"])");

        if (!match.Success)
        {
            throw new ParsingException("LTV-T-Series: Failed to determine the camera model");
        }

        return match.Value;
    }

    public string GetMediaPath()
    {
        // _subParams must be non-null here. Main maps to stream 1 and any other type maps to
        // stream 2.
        int streamNum = _subParams.StreamType == StreamTypes.Main ? 1 : 2;

        string defaultMediaPathFormat = string.Format("/stream{0}", streamNum);

        if (HasFirmwareInfo)
        {
            return defaultMediaPathFormat;
        }
        
        // Both naming variants are asked for in one call, e.g.
        // network.rtsp.stream.2.url&network.rtsp.stream_2.url for a sub stream; the regex accepts
        // whichever answers ok.
        string streamInfo = SendCameraQuery(string.Format("network.rtsp.stream.{0}.url&network.rtsp.stream_{1}.url", streamNum, streamNum), "ipcamera=test");

        string mediaPath;

        if (TryGetMediaPath(streamInfo, out mediaPath))
        {
            return mediaPath;
        }

        Logger.Warn("LTV-T-Series: Got wrong mediaPath from camera. Trying to use default mediaPath");
        return defaultMediaPathFormat;
    }

    #endregion

    #region Public internal functions

	public string SendCameraQuery(string commandName, string parameters = "ipcamera=test")
    {
        // Reading ApiFormAttribute triggers the firmware probe on first use.
        string targetUri = "/cgi-bin/" + ApiFormAttribute.GetPrefix + commandName;

        string result = TryGet(targetUri, parameters);

        return result;
    }

    public string SendCameraRequest(string commandName, string parameters = "ipcamera=test")
    {
        string targetUri = "/cgi-bin/" + ApiFormAttribute.SetPrefix + commandName;

        string result = TryGet(targetUri, parameters);

        return result;
    }
    
    private string TryGet(string path, string parameters)
    {
        RequestSettings executor = new RequestSettings(_conParams, path);
        executor.UpdateHttpParametersString(parameters);

        RequestSettings command = executor; 
        WebRequest request = WebRequestFactory.CreateGetRequest(command);

        try
        {
            string res = _commandExecutor.Get(request, null, null, null);

            return res;
        }
        catch (CgiCommandExecutorException e)
        {
            Exception innerException = e.InnerException;

            // Only a web-level failure leads to the fallback. Any other inner exception is logged
            // and rethrown, keeping its stack.
            if (!(innerException is WebException))
            {
                Logger.ErrorException(e, "Failed request for a camera.");
                throw;
            }

            Logger.Info("Use digest authorization with query parameters.");
            // The same path and parameters are retried through CameraPageClient, and its result is
            // returned as is.
            string result = _authSetuper.ReadCameraPage(path, parameters);

            return result;
        }
    }

    #endregion

    #region Private members

    private bool NewAuthStarted()
    {
        // Calls TryGet directly rather than SendCameraQuery, because that method reads
        // ApiFormAttribute, whose lazy depends on this probe.
        string result = TryGet("/cgi-bin/camget?ipcam.system.information.fw_version", string.Empty);

        // An empty reply counts as legacy firmware, not an error.
        if (string.IsNullOrEmpty(result))
        {
            return false;
        }

        var match = Regex.Match(result, "(?<=system\\.information\\.fw_version\":\\[\"ok\",\\s*\").*?(?=\"])");

        return match.Success;
    }

	private CommandSet GetApiFormAttribute()
    {
        if (!HasFirmwareInfo)
        {
            return CommandSet.LegacyCommands;
        }

        return CommandSet.CameraCommands;
    }
    
    #endregion

    internal static bool TryGetMediaPath(string camResponse, out string mediaPath)
    {
        mediaPath = null;

        if (string.IsNullOrEmpty(camResponse))
        {
            return false;
        }

        var match = _streamRegex.Match(camResponse);

        if (!match.Success)
        {
            return false;
        }

        // Prefixes a slash, so live1 becomes /live1.
        mediaPath = "/" + match.Groups["mediaPath"].Value;

        return true;
    }
}

internal class MidedorSingleIpDevice : CameraStreamBase
{
    private readonly CameraClient _mediaPathProvider;

    public MidedorSingleIpDevice(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _mediaPathProvider = new CameraClient(conParams, subParams);
        PlayerRegistry.SetEnabled(true);
    }
    
    protected override int GetPort()
    {
        // 554 is the standard RTSP port.
        return 554;
    }

    protected override string GetMediaPath()
    {
        return _mediaPathProvider.GetMediaPath();
    }
}
