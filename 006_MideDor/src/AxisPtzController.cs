/*
 * Drives a pan-tilt-zoom camera by sending HTTP GET queries that all start from one CGI prefix
 * carrying the camera id. Initialize must run first, because it creates the HTTP client, the
 * prefix, the infrared-light and zoom/focus helper objects, and fills the Support flags from the
 * text of an info query. Zoom and focus commands go to the helper object when it reports
 * continuous-move support, and otherwise fall back to relative rzoom/rfocus queries. Replies to
 * queries are parsed with regular expressions into preset names or a position. Most commands are
 * sent async without waiting, while step and continuous moves use the blocking SendGetQuery.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;

internal class AxisPtzController : PtzControllerBase
{
	/// <summary>
	/// Created in Initialize and reused by every command, including the two helper objects built
	/// from it.
	/// </summary>
	private CgiHttpClient _httpWebHelper;
	/// <summary>
	/// Every command appends "&amp;name=value" pairs to this prefix, so it stays null and unusable
	/// until Initialize has run.
	/// </summary>
	private string _ptzHttpPrefix;
	private CameraIdentity _sourceIdentifier;
	/// <summary>
	/// When false, QueryPresetsNames logs and returns an empty array without querying the camera.
	/// </summary>
	private bool _presetSupported;
	private InfraredLightControl _iovControl;
	/// <summary>
	/// Supplies the continuous zoom/focus flags and the alternative zoom and focus command paths
	/// used when those flags are true.
	/// </summary>
	private ZoomFocusCapabilities _additionalCapabilities;

	#region CTOR

	public AxisPtzController(ConnectionParameters conParams)
		: base(conParams)
	{ }

	#endregion


	public override void Initialize()
	{
		_sourceIdentifier = new CameraIdentity(ConParams, null);
		_httpWebHelper = new CgiHttpClient(ConParams);
		// The camera id goes into the prefix, so each query addresses this one channel.
		string camId = _sourceIdentifier.GetCameraId();
		_ptzHttpPrefix = "/axis-cgi/com/ptz.cgi?camera=" + camId;

		Support.SetAbsolutePositionSupports = true;
		Support.SetRelativePositionSupports = true;
		Support.ManualIrisSupports = true;
		Support.AutoIrisSupports = true;
		Support.NightModeSupports = true;
		Support.GetAbsolutePositionSupports = true;

		// Both helpers are created before the info query because both branches below read
		// _additionalCapabilities.
		_iovControl = InfraredLightControl.GetInputOutputVideoControl(camId, _httpWebHelper);
		_additionalCapabilities = ZoomFocusCapabilities.GetAdditionalCapabilities(camId, _httpWebHelper);

		Support.InfraredLightSupports = _iovControl.IovInputExist;

		// The info query is tried at most twice; the second attempt is made only when the first
		// reply is null or empty.
		string result = _httpWebHelper.SendGetQuery(_ptzHttpPrefix + "&info=1");
		if (string.IsNullOrEmpty(result))
			result = _httpWebHelper.SendGetQuery(_ptzHttpPrefix + "&info=1");
		// With no reply at all, presets and the listed features are assumed available, with all
		// pan-tilt directions, instead of being derived from the reply text.
		if (string.IsNullOrEmpty(result))
		{
			_presetSupported = true;
			Support.ContiniousZoomSupports = !_additionalCapabilities.ContiniousZoomMoveSupported;
			Support.ContiniousFocusSupports = !_additionalCapabilities.ContiniousFocusMoveSupported;
			Support.ZoomSupports = Support.ManualFocusSupports = Support.AreaZoomSupports = Support.MoveToSupports =
			Support.HomePositionSupports = Support.AutoFocusSupports = true;
			Support.SupportedContiniousMoveDirections = Support.SupportedStepMoveDirections = PanTiltDirection.All;
		}
		else
		{
			// Each capability is found by an ordinal, case-sensitive substring search of the
			// reply. For example, a reply containing "query" enables presets, and continuous zoom
			// needs both "rzoom" and "continuouszoommove".
			_presetSupported = result.IndexOf("query", StringComparison.Ordinal) != -1;
			Support.ContiniousZoomSupports = result.IndexOf("rzoom", StringComparison.Ordinal) != -1 &&
			                           result.IndexOf("continuouszoommove", StringComparison.Ordinal) != -1;
			// Zoom counts as supported if either the reply or the helper provides it.
			Support.ZoomSupports = Support.ContiniousZoomSupports || _additionalCapabilities.ContiniousZoomMoveSupported;
			Support.ContiniousFocusSupports = result.IndexOf("rfocus", StringComparison.Ordinal) != -1 &&
			                            result.IndexOf("continuousfocusmove", StringComparison.Ordinal) != -1;
			Support.ManualFocusSupports = Support.ContiniousFocusSupports || _additionalCapabilities.ContiniousFocusMoveSupported;
			Support.AreaZoomSupports = result.IndexOf("areazoom", StringComparison.Ordinal) != -1;
			Support.MoveToSupports = result.IndexOf("center", StringComparison.Ordinal) != -1;

			if (!string.IsNullOrEmpty(result))
			{
				// Needs "move=" followed later on the same line by "home", since "." does not
				// cross a newline.
				Match match = Regex.Match(result, @"move=.*home\s*");
				if (match.Success)
					Support.HomePositionSupports = true;
			}


			Support.SupportedContiniousMoveDirections = result.IndexOf("continuouspantiltmove", StringComparison.Ordinal) != -1 ? PanTiltDirection.All : PanTiltDirection.None;

			if (result.IndexOf("rpan", StringComparison.Ordinal) != -1 || result.IndexOf("rtilt", StringComparison.Ordinal) != -1)
				Support.SupportedStepMoveDirections = PanTiltDirection.All;
			else
				Support.SupportedStepMoveDirections = PanTiltDirection.None;

			// When the reply lists speed, a speed of 100 is sent without waiting for an answer.
			if (result.IndexOf("speed", StringComparison.Ordinal) != -1)
				_httpWebHelper.SendIgnorableGetQueryAsync(_ptzHttpPrefix + "&speed=100");

			Support.AutoFocusSupports = result.IndexOf("autofocus", StringComparison.Ordinal) != -1
				|| _additionalCapabilities.ContiniousFocusMoveSupported;
		}
	}

	/// <summary>
	/// Queries the camera afresh on every call and stores the result in presetNames, the array that
	/// SetPresetPosition indexes.
	/// </summary>
	public override string[] GetPresetsNames()
	{
		presetNames = QueryPresetsNames();
		return presetNames;
	}

	public override void SetPresetPosition(int presetNumber)
	{
		// presetNumber is an index into the array cached by GetPresetsNames, not the camera's own
		// preset number. The name is URL-escaped because it can contain spaces or symbols.
		_httpWebHelper.SendIgnorableGetQueryAsync(_ptzHttpPrefix + "&gotoserverpresetname=" + Uri.EscapeDataString(presetNames[presetNumber]));
	}

	public override void MoveToHome()
	{
		_httpWebHelper.SendIgnorableGetQueryAsync(_ptzHttpPrefix + "&move=home");
	}

	public override void SetAbsolutePosition(int pan, int tilt, int zoom)
	{
		// Zoom arrives in percent and goes through the shared converter, while pan and tilt are
		// sent unchanged.
		int valueMacroscope = (int)_percDecimalConvertor.ConvertPercentToDecimal0_9999(zoom);
		_httpWebHelper.SendIgnorableGetQueryAsync(String.Format("{0}&pan={1}&tilt={2}&zoom={3}", _ptzHttpPrefix, pan, tilt, valueMacroscope));
	}

	public override AbsoluteCameraPosition GetAbsolutePosition()
	{
		string result = _httpWebHelper.SendGetQuery(_ptzHttpPrefix + "&query=position");
		AbsoluteCameraPosition position;
		// On a parse failure the method logs and returns a position of all zeros, which callers
		// cannot tell apart from a real zero position.
		if (TryParsePosition(result, out position))
			return position;

		Logger.WriteLine("Couldn't to get absolute position of the camera. {16797c43-2f3f-4a1c-bead-09ae5466bded}");
		return new AbsoluteCameraPosition(0, 0, 0);
	}

	public override void SetRelativePosition(int panSpeed, int tiltSpeed, double zoomSpeed)
	{
		// The -100..100 zoom speed is mapped onto -9999..9999, so its sign, which gives the
		// direction, is kept.
		var macrozoomSpeed = (int)CoordinateMath.ConvertPercentToDecimal0_9999(zoomSpeed, -100, 100, -9999, 9999);

		_httpWebHelper.SendIgnorableGetQueryAsync(String.Format("{0}&rpan={1}&rtilt={2}&rzoom={3}", _ptzHttpPrefix, panSpeed, tiltSpeed, macrozoomSpeed));
	}

	public override void IrisOpen(int value)
	{
		int valueMacroscope = (int)_percDecimalConvertor.ConvertPercentToDecimal0_9999(value);
		_httpWebHelper.SendIgnorableGetQueryAsync(String.Format("{0}&riris={1}", _ptzHttpPrefix, valueMacroscope));
	}

	public override void IrisClose(int value)
	{
		int valueMacroscope = (int)_percDecimalConvertor.ConvertPercentToDecimal0_9999(value);
		// The minus sign is written literally into the query, so the converted magnitude is sent
		// as a negative relative iris step.
		_httpWebHelper.SendIgnorableGetQueryAsync(String.Format("{0}&riris=-{1}", _ptzHttpPrefix, valueMacroscope));
	}

	public override void SetAutoIris()
	{
		_httpWebHelper.SendIgnorableGetQueryAsync(_ptzHttpPrefix + "&autoiris=on");
	}

	public override void TurnOnInfraredLight()
	{
		_iovControl.TurnOnIrLight();
	}

	public override void TurnOffInfraredLight()
	{
		_iovControl.TurnOffIrLight();
	}

	public override void SetAutoFocus()
	{
		// The helper path takes precedence whenever it reports continuous focus support.
		if (_additionalCapabilities.ContiniousFocusMoveSupported)
			_additionalCapabilities.SetAutoFocus();
		else
			_httpWebHelper.SendIgnorableGetQueryAsync(_ptzHttpPrefix + "&autofocus=on");
	}

	public override void FocusFar(int value)
	{
		if (_additionalCapabilities.ContiniousFocusMoveSupported)
			_additionalCapabilities.FocusFar(value);
		else
			InternalFocusFar(value);
	}

	public override void FocusNear(int value)
	{
		// Near focus reuses the far-focus path with a negated value, so the direction is carried
		// only by the sign.
		int neg = -value;
		if (_additionalCapabilities.ContiniousFocusMoveSupported) 
			_additionalCapabilities.FocusFar(neg);
		else 
			InternalFocusFar(neg);
	}

	

	public override void TurnOnBacklight()
	{
		_httpWebHelper.SendIgnorableGetQueryAsync(_ptzHttpPrefix + "&backlight=on");
	}

	public override void TurnOffBacklight()
	{
		_httpWebHelper.SendIgnorableGetQueryAsync(_ptzHttpPrefix + "&backlight=off");
	}


	#region Relative move

	public override void StepMove(int pan, int tilt)
	{
		var panParam = ConvertValue(pan, 15, 1, 100, 1, true);
		var tiltParam = ConvertValue(tilt, 15, 1, 100, 1, true);
		// Each axis is sent only when its raw input is nonzero, as its own blocking query, pan
		// first, so a pure tilt sends just rtilt.
		if (pan != 0)
			_httpWebHelper.SendGetQuery(String.Format("{0}&rpan={1}", _ptzHttpPrefix, panParam));
		if (tilt != 0)
			_httpWebHelper.SendGetQuery(String.Format("{0}&rtilt={1}", _ptzHttpPrefix, tiltParam));
	}

	public override void StepZoomIn(int zoomStep)
	{
		if (_additionalCapabilities.ContiniousZoomMoveSupported)
		{
			_additionalCapabilities.StepZoomIn(zoomStep);
			return;
		}

		InternalZoomIn(zoomStep);
	}

	public override void StepZoomOut(int zoomStep)
	{
		// Zoom out reuses the zoom-in path with a negated step.
		int neg = -zoomStep;
		if (_additionalCapabilities.ContiniousZoomMoveSupported)
		{
			_additionalCapabilities.StepZoomIn(neg);
			return;
		}

		InternalZoomIn(neg);
	}


	public override void MoveTo(Point coordinate, Size imageSize)
	{
        // The clicked point is sent together with the image size it was measured in, so the camera
        // can scale it to its own frame.
        _httpWebHelper.SendIgnorableGetQueryAsync(String.Format("{0}&center={1},{2}&imagewidth={3}&imageheight={4}",_ptzHttpPrefix, coordinate.X, coordinate.Y, imageSize.Width, imageSize.Height));
	}

	public override void ShowRect(Rectangle rect, Size imageSize)
	{
		// Вычисляем центр рамки. В документации указана координата левого верхнего угла рамки увеличения. Но на самом деле это не так.
		// Ниже приведена формула расчета координаты центра рамки. 
		var centerX = rect.X + rect.Width/2;
		var centerY = rect.Y + rect.Height/2;
		// Returns only when both sides are zero, which avoids a zero denominator in the zoom ratio
		// below.
		if (rect.Width == 0 && rect.Height == 0)
			return;
		// Вычисляем коэффициент увеличения (побочный эффект - коэффициенты увеличения по осям могут не совпадать).
		int newZoom = (int)(100.0 * Math.Sqrt((imageSize.Width * imageSize.Width + imageSize.Height * imageSize.Height) /
		                                      (1.0 * rect.Width * rect.Width + rect.Height * rect.Height)));

		_httpWebHelper.SendIgnorableGetQueryAsync(String.Format("{0}&areazoom={1},{2},{3}&imagewidth={4}&imageheight={5}", _ptzHttpPrefix, centerX, centerY, newZoom, imageSize.Width, imageSize.Height));
	}
	#endregion


	#region Support methods
	
	/// <summary>
	/// Parses "number=name" lines ending in a carriage return; a line ending in a bare newline is
	/// not matched. Names keep reply order and the numbers are dropped; for example,
	/// "presetposno1=Door\r" yields "Door".
	/// </summary>
	internal static List<string> ParsePresetNames(string result)
	{
		var presetsList = new List<string>();

		var matchList = Regex.Matches(result, @"(?<num>\d+)\s*=\s*(?<name>.*)\r");
		foreach (Match match in matchList)
		{
			if (match.Success)
				presetsList.Add(match.Groups["name"].Value);
		}
		return presetsList;
	}

	/// <summary>
	/// Any one of pan, tilt or zoom makes the result valid, and keys that are missing default to
	/// zero. Zoom is converted back from the camera scale to percent.
	/// </summary>
	internal static bool TryParsePosition(string result, out AbsoluteCameraPosition position)
	{
		position = null;
		if (String.IsNullOrEmpty(result))
			return false;
		var dict = ParseMoveResult(result);
		bool isCorrect = false;
		int pan = 0, tilt = 0, zoom = 0;
		if (dict.ContainsKey("pan"))
		{
			pan = dict["pan"];
			isCorrect = true;
		}
		if (dict.ContainsKey("tilt"))
		{
			tilt = dict["tilt"];
			isCorrect = true;
		}

		if (dict.ContainsKey("zoom"))
		{
			zoom = (int) _percDecimalConvertor.ConvertDecimal0_9999ToPercent(dict["zoom"]);
			isCorrect = true;
		}

		if (!isCorrect)
			return isCorrect;

		position = new AbsoluteCameraPosition(pan, tilt, zoom);
		return true;
	}

	
	#endregion

	#region Continious move methods

	/// <summary>
	/// Continuous moves are stopped by sending zero speeds.
	/// </summary>
	protected override void StopContinuousPanTilt()
	{
		_httpWebHelper.SendIgnorableGetQueryAsync(_ptzHttpPrefix + "&continuouspantiltmove=0,0");
	}

	protected override void StopContinuousZoom()
	{
		_httpWebHelper.SendIgnorableGetQueryAsync(_ptzHttpPrefix + "&continuouszoommove=0");
	}

	protected override void StopContinuousFocus()
	{
		_httpWebHelper.SendIgnorableGetQueryAsync(_ptzHttpPrefix + "&continuousfocusmove=0");
	}

	protected override void InternalPanTilt(int panSpeed, int tiltSpeed)
	{
		_httpWebHelper.SendGetQuery(String.Format("{0}&continuouspantiltmove={1},{2}", _ptzHttpPrefix, panSpeed, tiltSpeed));
	}

	protected override void ContinuousZoomIn(int zoomSpeed)
	{
		_httpWebHelper.SendGetQuery(String.Format("{0}&continuouszoommove={1}", _ptzHttpPrefix, zoomSpeed));
	}

	protected override void ContinuousZoomOut(int zoomSpeed)
	{
		_httpWebHelper.SendGetQuery(String.Format("{0}&continuouszoommove={1}", _ptzHttpPrefix, -zoomSpeed));
	}

	protected override void ContinuousFocusFar(int focusSpeed)
	{
		// Autofocus is switched off first so that the manual focus move is applied.
		_httpWebHelper.SendIgnorableGetQueryAsync(_ptzHttpPrefix + "&autofocus=off");
		_httpWebHelper.SendGetQuery(String.Format("{0}&continuousfocusmove={1}", _ptzHttpPrefix, focusSpeed));
	}

	protected override void ContinuousFocusNear(int focusSpeed)
	{
		_httpWebHelper.SendIgnorableGetQueryAsync(_ptzHttpPrefix + "&autofocus=off");
		_httpWebHelper.SendGetQuery(String.Format("{0}&continuousfocusmove={1}", _ptzHttpPrefix, -focusSpeed));
	}
	#endregion
	#region Service methods
	/// <summary>
	/// Static, so it is shared by all instances and can be used by the static TryParsePosition.
	/// </summary>
	private static readonly CoordinateMath _percDecimalConvertor = new CoordinateMath(100, 1, 9999, 1);

	/// <summary>
	/// Matches only integers, so a value such as "pan=12.5" is read as 12.
	/// </summary>
	private static readonly Regex QueryMove = new Regex(@"(?<parameter>\w+)\s*=\s*(?<value>-?\d+)");

	/// <summary>
	/// Dictionary.Add throws when the reply repeats a parameter name, and int.Parse throws
	/// OverflowException on values beyond the Int32 range.
	/// </summary>
	private static Dictionary<string, int> ParseMoveResult(string moveResult)
	{
		var match = QueryMove.Matches(moveResult);
		var dict = new Dictionary<string, int>(match.Count);
		foreach (Match m in match)
		{
			string parameter = m.Groups["parameter"].Value;
			string value = m.Groups["value"].Value;
			var val = int.Parse(value);
			dict.Add(parameter, val);
		}
		return dict;
	}

	private string[] QueryPresetsNames()
	{
		var presetsList = new List<string>();

		if (!_presetSupported)
		{
			Logger.WriteLine("This camera does not support presets","{17C7FBE0-18DA-4B96-B155-3379BA8A74F1}");
			return presetsList.ToArray();
		}
		// Multi-channel servers and panoramic mode query presets for this camera only; otherwise
		// presets for all cameras are queried.
		string presetquery = ConParams.IsMultiChannelServer || ConParams.PanoramicMode != null
								 ? "presetposcam"
								 : "presetposall";
		string result = _httpWebHelper.SendGetQuery(_ptzHttpPrefix + "&query=" + presetquery);
		if (string.IsNullOrEmpty(result))
		{
			Logger.WriteLine("Error receiving PTZ cameras presets", "{1F9C1541-B7A6-452A-A771-6666F6B6BFD2}");
			return presetsList.ToArray();
		}

		presetsList = ParsePresetNames(result);
		return presetsList.ToArray();

	}

	private void InternalZoomIn(int value)
	{
		// Same signed mapping as SetRelativePosition: -100..100 percent becomes a relative rzoom
		// of -9999..9999.
		int valueMacroscope = (int)CoordinateMath.ConvertPercentToDecimal0_9999(value, -100, 100, -9999, 9999);
		_httpWebHelper.SendIgnorableGetQueryAsync(String.Format("{0}&rzoom={1}", _ptzHttpPrefix, valueMacroscope));
	}

	private void InternalFocusFar(int value)
	{
		// The signed mapping lets a single rfocus query serve both FocusFar and FocusNear.
		int valueMacroscope = (int)CoordinateMath.ConvertPercentToDecimal0_9999(value, -100, 100, -9999, 9999);
		_httpWebHelper.SendIgnorableGetQueryAsync(String.Format("{0}&rfocus={1}", _ptzHttpPrefix, valueMacroscope));
	}
	#endregion
}
