/*
 * Abstract base for RTSP stream clients that decides, from the alternative-stream flag, which
 * supplied sub-stream parameter set is current and which is the other. Subclasses implement
 * connecting, disconnecting and listing profiles and detection rules, and fill in Port,
 * StreamPath, ProfileName and ProfileIndex. Two static caches keyed by Endpoint hold one string
 * per stream type, so every instance with the same Endpoint shares them.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;

/// <summary>
/// Базовый класс для чтения видеопотокок протоколом RTSP
/// </summary>
internal abstract class OnvifClient : OnvifCameraBase
{
    /// <summary>
    /// Static, so all instances share it: the outer key is Endpoint, and the inner map has one
    /// entry per stream type.
    /// </summary>
    private static readonly ConcurrentDictionary<string,
        ConcurrentDictionary<StreamTypes, string>> CachedRtspProfiles = new ConcurrentDictionary<
        string, ConcurrentDictionary<StreamTypes, string>>();

    private static readonly ConcurrentDictionary<string,
        ConcurrentDictionary<StreamTypes, string>> CachedRtspUris = new ConcurrentDictionary<
        string, ConcurrentDictionary<StreamTypes, string>>();

    private readonly SubStreamParameters[] _subParams;
    private readonly bool _isAlternativeStream;
    private string _profileName;
    private int _profileIndex;

    public abstract void Connect(ConnectionType conType);
    public abstract void Disconnect();
    public abstract List<INamedItem> GetDetectionRules();
    public abstract List<INamedItem> GetProfiles();
    /// <summary>Forgets this stream's cached profile and encoder tokens.</summary>
    public abstract void ResetStreamCache();

    /// <summary>The RTSP port and path of the stream, known once <see cref="Connect"/> has run.</summary>
    public int Port { get; protected set; }
    public string StreamPath { get; protected set; }
    public bool SupportsPullPointEvents => IsEventSupported;

    protected OnvifClient(ConnectionParameters conParams,
        SubStreamParameters[] subParams,
        bool isAlternativeStream,
        bool isUsingOnlyExternalPort
        ) : base(conParams, subParams, isAlternativeStream, isUsingOnlyExternalPort)
    {
        _subParams = subParams;
        _isAlternativeStream = isAlternativeStream;
    }

    public string ProfileName
    {
        get => _profileName;
        protected set => _profileName = value;
    }

    public int ProfileIndex
    {
        get => _profileIndex;
        protected set => _profileIndex = value;
    }

    protected bool HasOtherSubParams => _subParams.Length > 1;

    protected SubStreamParameters OtherSubStreamParameters
    {
        get
        {
            // With a single entry, the current and the other set are the same object; otherwise
            // the other set is whichever one is not current.
            if (_subParams.Length == 1) return _subParams[0];

            return _isAlternativeStream ? _subParams[0] : _subParams[1];
        }
    }

    /// <summary>
    /// The alternative stream reads index 1, so that case needs at least two entries.
    /// </summary>
    protected SubStreamParameters CurrentStreamParameters => _isAlternativeStream ? _subParams[1] : _subParams[0];

    protected string MediaProfileName => _isAlternativeStream
        ? "mcAltMediaProfile"
        : "mcMediaProfile";

    /// <summary>
    /// Gives the squared distance of a resolution from 640x480, for ranking candidates by
    /// closeness: 640x480 gives 0, and 1280x720 gives 640*640 + 240*240 = 467200.
    /// </summary>
    protected static int DistanceSquaredFromCenter(int width, int height)
    {
        // Расчитываем дельту от нашего разрешения для потоков
        return (width - 640) * (width - 640) + (height - 480) * (height - 480);
    }

    protected ConcurrentDictionary<StreamTypes, string> GetProfileTokenCache()
    {
        // The first call for an Endpoint seeds both stream types with null, which means not yet
        // known; later calls return that same shared map.
        var cachedProfiles = CachedRtspProfiles.GetOrAdd(Endpoint, _ =>
            new ConcurrentDictionary<StreamTypes, string>
        {
            [StreamTypes.MainStream] = null,
            [StreamTypes.AltStream] = null,
        });

        return cachedProfiles;
    }

    protected ConcurrentDictionary<StreamTypes, string> GetAltProfileTokenCache()
    {
        // Follows the same pattern as GetProfileTokenCache, but returns the map stored in
        // CachedRtspUris.
        var cachedUris = CachedRtspUris.GetOrAdd(Endpoint, _ =>
            new ConcurrentDictionary<StreamTypes, string>
            {
                [StreamTypes.MainStream] = null,
                [StreamTypes.AltStream] = null,
            });

        return cachedUris;
    }
}
