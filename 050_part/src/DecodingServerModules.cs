using System;

/// <summary>
/// The decoding server's own services: its starter (ServerLauncher, RawFrameProviderService), which the watchdog
/// resolves to start the server, and the decoding service the starter takes (FrameDecodingService, FrameServiceFactory
/// over the decoder factory DecoderFactory and the channels of the common configuration, which this process is given
/// none of (an empty CommonConfig); it holds no live channels, so the stream sizes are unknown).
/// </summary>
class DecodingModule : RegistrationModule
{
    public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
    {
        registry.Register<ServerLauncher, RawFrameProviderService>();
        registry.Register<Gardalor.ICameraStreamsSource, LiveCameraStreamsSource>();
        registry.Register<IDecoderFactory, DecoderFactory>();
        registry.Register<FrameDecodingService, FrameServiceFactory>();
        registry.Register<Gardalor.Config.IChannelsConfigReader, Gardalor.Config.ChannelsConfigReader>();
        registry.RegisterInstance(new Gardalor.Config.CommonConfig());
    }
}

/// <summary>
/// The managers of the decoding server's start (ServerServicesModule); none of its services is built yet, so it
/// registers nothing.
/// </summary>
class ManagersModule : RegistrationModule
{
}

/// <summary>
/// The user accounts of the decoding server's start (ServerServicesModule); none of its services is built yet, so it
/// registers nothing.
/// </summary>
class AccountsModule : RegistrationModule
{
}

/// <summary>
/// What handles a client's decode requests, as the decoding server's module registers it with the hosting framework.
/// </summary>
interface IRequestHandler
{
}

/// <summary>
/// The handler of decode requests that ServerServicesModule registers (the requests themselves reach the server
/// through its shared-memory command channel, DecodingServer).
/// </summary>
class DecodeRequestHandler : IRequestHandler
{
}

/// <summary>
/// A client's request to the decoding server, as its module pairs it with its reply (ClientResponse).
/// </summary>
class ClientRequest
{
}

/// <summary>
/// The decoding server's reply to a ClientRequest.
/// </summary>
class ClientResponse
{
}
