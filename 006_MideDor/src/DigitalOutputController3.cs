/*
 * Drives a device's relay outputs over HTTP: each call sends a GET to digitalio.cgi with the
 * stored credentials, channel and level, plus a random rnd value so consecutive URLs differ.
 */
using System;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Класс для управления реле (IOController)
/// </summary>
public class DigitalOutputController3 : DigitalOutputsControllerBase
{
	private readonly Random _rand;

	public DigitalOutputController3( ConnectionParameters conParams )
		: base( conParams )
	{
		_rand = new Random(Environment.TickCount);
	}

	#region DigitalOutputsBase override

	public override void Reinitialization()
	{
		// Sets device 0 to level 0 and then reports that impulse mode is unsupported.
		HttpDeviceHelper.GetTextWithOptions(Credential, string.Format("http://{0}/cgi-bin/admin/digitalio.cgi?device=0&Enable=0&rnd={1}", Address, _rand.Next(100000, 999999)));
		Capabilities.ImpulseModeSupports = false;			
	}

	public override void SetOutput(int idChannel, int value)
	{
		HttpDeviceHelper.GetTextWithOptions(Credential, String.Format("http://{0}/cgi-bin/admin/digitalio.cgi?device={1}&Enable={2}&rnd={3}", Address, idChannel, value, _rand.Next(100000, 999999)));
	}

	#endregion	
}
