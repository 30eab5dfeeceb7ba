/*
 * Declares contracts for the channel layer. Providers map a stream key to a channel handle, and a
 * registry creates, finds and removes channels by key. Channels hand each decoding request a
 * reader and drop subscribers by id.
 */
using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

interface IChannelProvider
{
    ChannelHandle GetChannel(StreamKey key);
}

interface IChannel
{
    ChannelReader Subscribe(IDecodingRequest request);

    void Unsubscribe(Guid subscriberId);
}

interface IChannelRegistry
{
    IChannel CreateAndAddChannel(IDecodingRequest subscriptionParameters, IRawFramesProvider rawFrameReader);

    IChannel FindChannel(ChannelStreamKey key);

    void RemoveChannel(ChannelStreamKey key);
}

interface IStreamRegistry
{
    bool RegisterSubscriber(Guid subscriberId, IConsumerFilter filter);
}

interface IPacketCodec : IDisposable
{
    int Encode(PacketHandle packet);

    void Decode(PacketHandle packet, IUnsafeBytes bytes);
}

interface IFrameLookup : IDisposable
{
    LookupResult Lookup(int key);
}
