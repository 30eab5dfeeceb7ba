/*
 * Registers platform-dependent decoders and decoding services, choosing what is added from the
 * operating system reported by the platform info.
 */
using Gardalor;

///<summary>
/// Registers decoders for the current platform.
///</summary>
public class PlatformDecoderRegistrar : PlatformRegistrarBase
{
	public override void Register(DecoderRegistry registry, PlatformInfo platform)
	{
        if (platform.GetOSType() == OSType.Win32NT)
        {
            registry.Add<PlatformDecoderType>(PlatformDecoderProvider.CreateDefaultWin32());
        }

        // Windows and Unix are checked separately; for any other OS type no platform decoder
        // provider is added.
        if (platform.GetOSType() == OSType.Unix)
        {
            registry.Add<PlatformDecoderType>(PlatformDecoderProvider.CreateDefaultUnix());
        }

	}

    public override void ConfigureServices(DecoderRegistryBuilder register, PlatformInfo platform)
	{
		register.AddTransient<IFrameDecodingService, Mpeg4DecoderHandler>();
        register.AddTransient<MjpegDecoderType, MjpegDecoderHandler>();
        // The two handlers above are registered on every platform, while IDecodingService is
        // registered only on Windows.
        if(platform.GetOSType() == OSType.Win32NT)
		    register.AddTransient<IDecodingService, DecodingService>();
	}

}
