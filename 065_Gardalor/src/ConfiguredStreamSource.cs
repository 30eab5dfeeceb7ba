/*
 * Sets up a Subscriber whose inherited SubstreamTypeMap maps Video and Transcode streams to
 * SiMediaProvider and Area and Area2 streams to MulticastFakeSubstream. It keeps the general and
 * multi-server config readers so that InitializeSubstream can hand them to every SiMediaProvider
 * it receives. The two constructors build the same map and differ only in that the first one also
 * forces authentication info.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

public class ConfiguredStreamSource : Subscriber
{
    private readonly IGeneralConfigParamsReader _generalConfigParams;
    private readonly IMultiServerConfigReader _multiServerConfigReader;

    /// <summary>
    /// The map is filled before ForceAuthInfo runs, so the forced credentials are applied last,
    /// after the base constructor and the type registrations.
    /// </summary>
    public ConfiguredStreamSource(
        IServerForChannelResolver serverForChannelResolver,
        IGeneralConfigParamsReader generalConfigParams,
        IMultiServerConfigReader multiServerConfigReader,
        ConnectionParameters conParams,
        SubStreamParameters[] subParams,
        AuthInfo forceAuthInfo)
        : base(serverForChannelResolver, conParams, subParams)
    {
        _generalConfigParams = generalConfigParams;
        _multiServerConfigReader = multiServerConfigReader;
        SubstreamTypeMap [ChannelStreamTypes.Video] = typeof(SiMediaProvider );
        SubstreamTypeMap [ChannelStreamTypes.Transcode] = typeof(SiMediaProvider );
        SubstreamTypeMap [ChannelStreamTypes.Area] = typeof(MulticastFakeSubstream);
        SubstreamTypeMap [ChannelStreamTypes.Area2] = typeof(MulticastFakeSubstream);
        ForceAuthInfo(forceAuthInfo);
    }

    public ConfiguredStreamSource(
        IServerForChannelResolver serverForChannelResolver,
        IGeneralConfigParamsReader generalConfigParams,
        IMultiServerConfigReader multiServerConfigReader,
        ConnectionParameters conParams,
        SubStreamParameters[] subParams)
        : base(serverForChannelResolver, conParams, subParams)
    {
        _generalConfigParams = generalConfigParams;
        _multiServerConfigReader = multiServerConfigReader;
        SubstreamTypeMap [ChannelStreamTypes.Video] = typeof(SiMediaProvider );
        SubstreamTypeMap [ChannelStreamTypes.Transcode] = typeof(SiMediaProvider );
        SubstreamTypeMap [ChannelStreamTypes.Area] = typeof(MulticastFakeSubstream);
        SubstreamTypeMap [ChannelStreamTypes.Area2] = typeof(MulticastFakeSubstream);
    }

    /// <summary>
    /// The base initialization always runs first, and the config readers are injected only
    /// afterwards, so a SiMediaProvider gets them on top of whatever the base set up.
    /// </summary>
    protected override void InitializeSubstream(StreamProviderBase sp )
    {
        base.InitializeSubstream(sp );
        var provider = sp as SiMediaProvider;

        // The cast yields null for any provider that is not a SiMediaProvider, for example a
        // MulticastFakeSubstream, and such providers get only the base initialization.
        if (provider == null )
        {
            return;
        }

        provider.Initialize(_generalConfigParams, _multiServerConfigReader);
    }
}
