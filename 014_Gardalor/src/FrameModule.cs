/// <summary>
/// The server's frame providing and decoding: the decoding server the host opens (NetworkMonitor) is launched
/// through the raw frames provider service; the decoding service (FrameDecodingService) is FrameServiceFactory, over
/// the decoder factory (DecoderFactory, its frame sizes from the live channels).
/// </summary>
public class FrameModule : RegistrationModule
{
	public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
	{
		registry.Register<ServerLauncher, RawFrameProviderService>();
		registry.Register<Gardalor.ICameraStreamsSource, LiveCameraStreamsSource>();
		registry.Register<IDecoderFactory, DecoderFactory>();
		registry.Register<FrameDecodingService, FrameServiceFactory>();
		registry.Register<IChannelBindingSource, FrameServiceFactory>();
		// The host keeps a frame buffer it never reads from; it is one over no stream.
		registry.RegisterInstance(new FrameBuffer(System.IO.Stream.Null));
	}
}
