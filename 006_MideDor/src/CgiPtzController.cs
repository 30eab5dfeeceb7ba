/// <summary>
/// Controls a camera's pan, tilt, zoom, focus, iris, infrared light and wiper with HTTP GET
/// requests to a CGI endpoint. The constructor builds a query prefix once from the login, password
/// and zero-based channel. Each command appends one parameter to that prefix and sends it through
/// HttpRequestExecutor. Opposite directions reuse one request method with a negated velocity, and
/// the Reset methods send a velocity of 0. Reinitialization reads the device capabilities and falls
/// back to an empty capability set when they can't be parsed.
/// </summary>
internal class CgiPtzController : PtzControllerBase
{
	private const string _onCommand = "on";
	private const string _offCommand = "off";
	private readonly string _commandPrefix;


	public CgiPtzController(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
		: base(conParams)
	{
		var channelNumber = ConnectionHelper.GetChannelNumberThatStartsFromZero(conParams);
		// Login and password are URL-escaped so that reserved characters can't break the query
		// string, and a null value becomes an empty string.
		_commandPrefix = string.Format(@"/cgi-bin/ptz_cgi?user={0}&pwd={1}&channel={2}", System.Uri.EscapeDataString(conParams.Login ?? string.Empty),
			System.Uri.EscapeDataString(conParams.Password ?? string.Empty),
			channelNumber);
	}


	public override void Reinitialization()
	{
		base.Reinitialization();

	    string getCapResult = HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, _commandPrefix + "&info=1");
        // When the info=1 response doesn't parse, Capabilities is replaced with a new default
        // instance and an error is logged.
        if (!PtzCapabilityParser.TryParse(getCapResult, out Capabilities))
		{
			Capabilities = new Gardalor.IpDevices.PTZ.PtzCapabilities();
			Logger.LogError("Couldn't get ptz capabilities from device. {725E6B93-BD3F-42D6-BF09-5B7D50465B92}");
		}

		// Fills PresetNames for 20 presets; GetPresetsNames returns this array.
		InitPresetNames(20);
	}

	public override string[] GetPresetsNames()
	{
        return PresetNames;
	}


	public override void SetPresetPosition(int presetNumber)
	{
		// Callers number presets from 0, but the request numbers them from 1, so preset 0 sends
		// gotopresetno=1.
		var displayNumber = presetNumber + 1;

		var request = string.Format("{0}&gotopresetno={1}", _commandPrefix, displayNumber);

        HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, request);
	}


	public override void SetAutoFocus()
	{
	    var request = string.Format("{0}&autofocus=on", _commandPrefix);

	    HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, request);
	}

	public override void ContiniousIrisOpen(int velocityParameterRation)
	{
		ContiniousIris(velocityParameterRation);
	}

	public override void ContiniousIrisClose(int velocityParameterRation)
	{
		// Closing sends the same continuousiris request with the sign flipped, so a velocity of 5
		// becomes continuousiris=-5.
		velocityParameterRation = -velocityParameterRation;
	    ContiniousIris(velocityParameterRation);
	}

	public override void TurnOnInfraredLight()
	{
		SwitchLight(true);
	}


	public override void TurnOffInfraredLight()
	{
		SwitchLight(false);
	}

	public override void TurnOnWiper()
	{
		SwitchWiper(true);
	}

	public override void TurnOffWiper()
	{
		SwitchWiper(false);
	}

	protected override void MoveContinuous(int horVelocityParameterRation, int verVelocityParameterRation)
	{
        // Both velocities go into one parameter as "horizontal,vertical", and ResetPanTilt sends
        // continuouspantilt=0,0.
        var request = string.Format("{0}&continuouspantilt={1},{2}", _commandPrefix, horVelocityParameterRation, verVelocityParameterRation);
        HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, request);
	}


	protected override void ZoomInContinuous(int velocityParameterRation)
	{
        var request = string.Format("{0}&continuouszoom={1}", _commandPrefix, velocityParameterRation);

        HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, request);
	}

	protected override void ZoomOutContinuous(int velocityParameterRation)
	{
		// Zooming out is the zoom-in request with a negative value, and ResetZoom sends
		// continuouszoom=0.
		velocityParameterRation = -velocityParameterRation;
		ZoomInContinuous(velocityParameterRation);
	}


	protected override void FocusNearContinuous(int velocityParameterRation)
	{
        var request = string.Format("{0}&continuousfocus={1}", _commandPrefix, velocityParameterRation);

        HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, request);
	}

	protected override void FocusFarContinuous(int velocityParameterRation)
	{
		// Focusing far is the focus-near request with a negative value, and ResetFocus sends
		// continuousfocus=0.
		velocityParameterRation = -velocityParameterRation;
		FocusNearContinuous(velocityParameterRation);
	}

	protected override void ResetPanTilt()
	{
        MoveContinuous(0,0);
	}

	protected override void ResetZoom()
	{
		ZoomInContinuous(0);
	}

	protected override void ResetFocus()
	{
		FocusNearContinuous(0);
	}


	private void ContiniousIris(int velocityParameterRation)
	{
        var request = string.Format("{0}&continuousiris={1}", _commandPrefix, velocityParameterRation);
        HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, request);
	}

	private void SwitchLight(bool light)
	{
		// The light and wiper requests share the on/off constants, so both send the same two
		// values.
		var lightOnOff = light ? _onCommand : _offCommand;

        var request = string.Format("{0}&light={1}", _commandPrefix, lightOnOff);

        HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, request);
	}


	private void SwitchWiper(bool wiper)
	{
		var wiperOnOff = wiper ? _onCommand : _offCommand;

        var request = string.Format("{0}&wiper={1}", _commandPrefix, wiperOnOff);

        HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, request);
	}
}
