/*
 * Registers the module's services: one codec wrapper fabric, created once here and shared as an
 * instance, which DecoderProvider gets through its constructor, plus the provider, shutdown
 * service and detector types.
 */
using System.Runtime.InteropServices;
using QuabeTec.CodecWrapper;

internal class DecoderModule : ModuleBase
{
	public override void OnInitialize([In] InitializeContext context, [In] ModuleContext moduleContext)
	{
	}

	public override void RegisterDecoders([In] RegistrationBuilder builder, [In] ModuleContext moduleContext)
	{
		builder.RegisterInstance<ICodecWrapperDecoderFabric, ICodecWrapperDecoderFabric>(CodecWrapperFabricFactory.Create());
		builder.Register<JpegDecoderKey, DecoderProvider>();
		builder.Register<ServiceBase, DecoderShutdownService>();
		builder.Register<ServiceKey, VideoCardDetector>();
	}
}
