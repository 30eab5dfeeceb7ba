/// <summary>
/// Wires decoding components into the two setup stages: ApplySetup registers one decoder catalog
/// instance built by DecoderCatalog.Create, and ApplyRegistrations registers three type pairs.
/// </summary>
public class ComponentRegistrationVisitor : SetupVisitorBase
{
	public override void ApplySetup(ChannelEvent framingLogicBase, ContextArgs settings)
	{
		framingLogicBase.RegisterInstance<IDecoderCatalog>(DecoderCatalog.Create());
	}
	public override void ApplyRegistrations(FrameEvent framingLogic, ContextArgs settings)
	{
		framingLogic.Register<FrameDecodingService, FrameServiceFactory>();
		framingLogic.Register<IDecodingServerPresence, DecodingServerWatcher>();
		framingLogic.Register<AudioFrameHandler, RawFrameProviderService>();
	}
}
