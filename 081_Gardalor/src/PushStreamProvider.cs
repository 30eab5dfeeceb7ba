/*
 * Stream provider for push channels. It registers PushFakeDataSubStream for both video substreams
 * and both sound streams, and it hands each such substream the push subsystem as its owner. The
 * constructor that takes authInfo also calls getListOfServers with it; the other constructor skips
 * that call.
 */
using System;

using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config.ConfigProviding;

public class PushStreamProvider : StreamProviderBase
{
    private readonly IPluginSettings pushSubsystem;

    public PushStreamProvider(IServerForChannelResolver serverForChannelResolver, IPluginSettings pushSubsystem, ConnectionParameters conParams, SubStreamParameters[] subParams, AuthInfo authInfo) 
        : base(serverForChannelResolver, conParams, subParams)
    {
        // Checked here because ConfigureSubStream passes this value to every
        // PushFakeDataSubStream, whose Connect uses it.
        if (pushSubsystem == null)
        {
            throw new ArgumentNullException("pushSubsystem");
        }

        this.pushSubsystem = pushSubsystem;

        _subStreamTypes[ChannelStreamTypes.SubStreamA] = typeof(PushFakeDataSubStream);
        _subStreamTypes[ChannelStreamTypes.SubStreamB] = typeof(PushFakeDataSubStream);
        _subStreamTypes[ChannelStreamTypes.SoundMainStream] = typeof(PushFakeDataSubStream);
        _subStreamTypes[ChannelStreamTypes.SoundAltStream] = typeof(PushFakeDataSubStream);
        getListOfServers(authInfo);
    }

    public PushStreamProvider(IServerForChannelResolver serverForChannelResolver, IPluginSettings pushSubsystem, ConnectionParameters conParams, SubStreamParameters[] subParams)
        : base(serverForChannelResolver, conParams, subParams)
    {
        if (pushSubsystem == null)
        {
            throw new ArgumentNullException("pushSubsystem");
        }

        this.pushSubsystem = pushSubsystem;

        _subStreamTypes[ChannelStreamTypes.SubStreamA] = typeof(PushFakeDataSubStream);
        _subStreamTypes[ChannelStreamTypes.SubStreamB] = typeof(PushFakeDataSubStream);
        _subStreamTypes[ChannelStreamTypes.SoundMainStream] = typeof(PushFakeDataSubStream);
        _subStreamTypes[ChannelStreamTypes.SoundAltStream] = typeof(PushFakeDataSubStream);
    }

    protected override void ConfigureSubStream(SubStream subStream)
    {
        // Base configuration runs first; the owner is then set only on substreams of type
        // PushFakeDataSubStream, and other types are left as the base configured them.
        base.ConfigureSubStream(subStream);

        var fakeSubStream = subStream as PushFakeDataSubStream;
        if (fakeSubStream != null)
        {
            fakeSubStream.SetOwner(pushSubsystem);
        }
    }
}
