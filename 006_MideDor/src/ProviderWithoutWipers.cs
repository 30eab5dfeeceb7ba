/*
 * A camera provider that turns off the wiper-control PTZ capability once the base construction has
 * finished.
 */
using System;

internal class ProviderWithoutWipers : CameraBase
{
	public ProviderWithoutWipers(
		Func<System.IO.Stream> streamFunc, string log)
		: base(streamFunc, log)
	{
		PtzCapabilities2.WipersControlSupports = false;
	}
}
