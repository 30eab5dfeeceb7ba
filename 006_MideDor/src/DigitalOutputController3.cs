using System;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Класс для управления реле (IOController)
/// </summary>
public class DigitalOutputController3 : DigitalOutputsBase
{
	private readonly Random _rand;

	public DigitalOutputController3( ConnectionParameters conParams )
		: base( conParams )
	{
		// Seeded from TickCount. It supplies the six-digit rnd parameter, so each request URL
		// differs from the last one.
		_rand = new Random(Environment.TickCount);
	}

	#region DigitalOutputsBase override

	public override void ResetOutput()
	{
		CameraHttpClient3.SendRequest(LogLogin, string.Format("http://{0}/cgi-bin/admin/digitalio.cgi?device=0&Enable=0&rnd={1}", _address, _rand.Next(100000, 999999)));
		// Turns impulse mode off for the device every time the outputs are reset.
		DeviceCapabilities2.ImpulseModeSupports = false;			
	}

	public override void SetOutput(int idChannel, int value)
	{
		CameraHttpClient3.SendRequest(LogLogin, String.Format("http://{0}/cgi-bin/admin/digitalio.cgi?device={1}&Enable={2}&rnd={3}", _address, idChannel, value, _rand.Next(100000, 999999)));
	}

	#endregion	
}
