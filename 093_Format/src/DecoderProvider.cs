/*
 * Builds the decoders the base provider asks for. The injected fabric goes to both fabric-based
 * decoders, and one process-wide settings object goes to the GPU decoder.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Gardalor;
using QuabeTec.CodecWrapper;

internal class DecoderProvider : DecoderProviderBase
{
	public DecoderProvider([In] ProviderContext context, [In] ProviderHost host, [In] ICodecWrapperDecoderFabric decoderFabric) : base(context, host)
	{
		this.decoderFabric = decoderFabric;
	}

	protected override JpegDecoder CreateDecoderInstance([In] DecodingSource source, [In] DecodingSubscriberParams subscriberParams)
	{
		return new GpuH264Decoder(source, subscriberParams, this.GetSharedSettings(), base.GetDecoderContext(), this.decoderFabric);
	}

	protected override JpegDecoder CreateSubscriberDecoder([In] DecodingSubscriberParams subscriberParams)
	{
		return new CustomH264Decoder(this.decoderFabric, subscriberParams);
	}

	protected override JpegDecoder CreateNativeDecoder()
	{
		// A 64-bit process decodes through the external host process pool, and a 32-bit one uses
		// the in-process native decoder.
		if (Environment.Is64BitProcess)
		{
			return new ExternalProcessJpegDecoder();
		}
		return new JpegNativeDecoder();
	}

	protected override DecoderSettings GetSharedSettings()
	{
		return DecoderProvider.accelerationProvider.Value;
	}

	private readonly ICodecWrapperDecoderFabric decoderFabric;

	/// <summary>
	/// Being static, one instance is shared by every provider; with PublicationOnly, racing threads
	/// may each build one, but all of them get the first value published.
	/// </summary>
	private static readonly Lazy<DxvaAccelerationProvider> accelerationProvider = new Lazy<DxvaAccelerationProvider>(() => new DxvaAccelerationProvider(), LazyThreadSafetyMode.PublicationOnly);
}
