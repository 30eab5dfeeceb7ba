/*
 * Controls a camera's pan, tilt, zoom and presets by sending HTTP GET requests to its CGI pages.
 * Reinitialization scrapes the preset list from the view page into PresetNames, which preset moves
 * later index into. Step and zoom actions send single requests. A continuous move starts one
 * long-running request object and afterwards only swaps its command URLs under a lock. Stop and
 * CleanUp dispose that request, so the next continuous move starts a fresh one.
 */
using System;
using Gardalor.IpDevices.PTZ;
using Basic.Device.Ptz.Enums;

/// <summary>
/// Класс для управления PTZ (PanTiltControl)
/// </summary>
public class PtzController9 : PtzControllerBase
{
	/// <summary>
	/// _lw is the handle of the running continuous-move request and _clw is the command holder it
	/// was started with. A null _lw means no continuous move is active.
	/// </summary>
	private IDisposable _lw;
	private PresetRequest _clw;

	#region .ctor

	public PtzController9( string logAddress, string logLogin, string logPasswd )
		: base( logAddress, logLogin, logPasswd )
	{
	}

	#endregion

	public override void CleanUp()
	{
		// Nulling the field after disposing lets a later MoveContinuous start a new request
		// instead of writing into the disposed one's holder.
		if( _lw != null )
		{
			_lw.Dispose();
			_lw = null;
		}
	}

	#region PtzControllerBase override

	/// <summary>
	/// Устройственно специфичная инициализация, в конце которой обязательно нужно выставить
	/// по камере свойство PtzCapabilities2
	/// </summary>
	public override void Reinitialization()
	{
		var mlist = new System.Collections.Generic.List<String>();
		var fileVideo = CameraHttpClient3.GetLines(Credentials,
		                                                  String.Format(
		                                                  	"{0}cgi-bin/view/index.cgi",
		                                                  	BaseUrl));
		// The preset options follow the line containing "=SubmitGoPresetPoint". Each later line up
		// to "</select>" yields its quoted value= text. If the marker is absent, PresetNames
		// becomes an empty array.
		for(int i = 0; i < fileVideo.Length; i++)
		{
			if( fileVideo[i].Contains("=SubmitGoPresetPoint") )
			{
				for(int j = i + 1; j < fileVideo.Length; j++)
				{
					if( fileVideo[j].Contains("</select>") )
					{
						break;
					}
					string tmp = StringHelper.GetFieldValue(fileVideo[j], "value=", new char[]{'\"'}, new char[]{'\"'});
					mlist.Add(tmp);
				}
				break;
			}
		}
		PresetNames = new string[mlist.Count];
		mlist.CopyTo(PresetNames);
		Capabilities.ZoomSupports = true;
		Capabilities.HomePositionSupports = true;
		Capabilities.ContiniousZoomSupports = true;
		// These eight step directions match the eight direction URLs that GetMoveCommand can
		// build.
		Capabilities.SupportedStepMoveDirections = (PanTiltDirection.Up | PanTiltDirection.Down | PanTiltDirection.Left | PanTiltDirection.Right |
		                                            PanTiltDirection.UpLeft | PanTiltDirection.UpRight | PanTiltDirection.DownLeft | PanTiltDirection.DownRight);
	}

	/// <summary>
	/// Позиции для сохраненных поворотов
	/// </summary>
	public override string[] GetPresetsNames()
	{
		return PresetNames;
	}

	/// <summary>
	/// Метод, в котором устройственно-специфичным образом переходит на позицию определенную 
	/// предустановленной позицией
	/// </summary>
	public override void SetPresetPosition(int position)
	{
		// position indexes PresetNames as filled by Reinitialization and must lie in 0..Length-1.
		// The preset's text, not its index, goes into the URL.
		var activeRecordUrl = String.Format(
			                  	"{0}cgi-bin/view/cammove.cgi?gotoPresetPoint={1}",
			                  	BaseUrl,
			                  	PresetNames[position]);
		CameraHttpClient3.SendRequest(Credentials, activeRecordUrl);
	}

	/// <summary>
	/// Перейти на "домашнюю" позицию камеры
	/// </summary>
	public override void MoveToHome()
	{
		// As in every URL here, no slash is inserted before cgi-bin, so BaseUrl is expected to end
		// with one.
		var activeRecordUrl = String.Format(
			                  	"{0}cgi-bin/view/cammove.cgi?move=home",
			                  	BaseUrl);
		CameraHttpClient3.SendRequest(Credentials, activeRecordUrl);
	}

	/// <summary>
	/// Остановка всех выполняющихся команд
	/// </summary>
	public override void Stop()
	{
		if( _lw != null )
		{
			_lw.Dispose();
			_lw = null;
		}
	}

	/// <summary>
	/// Перемещение камеры по шагам
	/// </summary>
	/// <param name="speedPan">Скорость по горизонтали</param>
	/// <param name="speedTilt">скорость по вертикали</param>
	public override void StepMove(int speedPan, int speedTilt)
	{
		var strarr = GetMoveCommand(speedPan, speedTilt);
		CameraHttpClient3.SendRequest(Credentials, strarr[0]);				
	}

	/// <summary>
	/// Перемещение без остановки. Продолжается до получения следующей команды управления.
	/// </summary>
	/// <param name="speedPan">Положительные значения - направо</param>
	/// <param name="speedTilt">Положительные значения - вверх</param>
	protected override void MoveContinuous(int speedPan, int speedTilt)
	{			
		var strarr = GetMoveCommand(speedPan, speedTilt);
		// Only the first call starts a request. Later calls replace the command pair inside the
		// existing PresetRequest while holding its CriticalSection, so the swap cannot interleave
		// with other code that locks the same object.
		if( _lw == null )
		{
			_clw = new PresetRequest(Credentials, strarr);
			_lw = CameraHttpClient3.GetRequestByHTTPWebRequestAsync(_clw);
		}
		else
		{
			lock( _clw.CriticalSection )
			{
				_clw.currentCommandStaking = strarr;
			}
		}
	}

	/// <summary>
	/// Шаг приближения
	/// </summary>
	public override void StepZoomIn(int zoomStepCount)
	{
		var strarr = GetZoomCommand(ZoomAction.Tele);
		CameraHttpClient3.SendRequest(Credentials, strarr[0]);				
	}

	/// <summary>
	/// Шаг удаления
	/// </summary>
	public override void StepZoomOut(int zoomStepCount)
	{
		var strarr = GetZoomCommand(ZoomAction.Wide);
		CameraHttpClient3.SendRequest(Credentials, strarr[0]);				
	}

	/// <summary>
	/// Начать приближение
	/// </summary>
	protected override void ZoomInContinuous(int zoomStepCount)
	{
		var strarr = GetZoomCommand(ZoomAction.Tele);
		CameraHttpClient3.SendRequest(Credentials, strarr[0]);
		// After sending, the caller stays blocked in ThreadHelper.Wait(500) before this method
		// returns.
		ThreadHelper.Wait(500);
	}

	/// <summary>
	/// Начать удаление
	/// </summary>
	protected override void ZoomOutContinuous(int zoomStepCount)
	{
		var strarr = GetZoomCommand(ZoomAction.Wide);
		CameraHttpClient3.SendRequest(Credentials, strarr[0]);
		ThreadHelper.Wait(500);
	}

	#endregion
	#region Internals

	private String[] GetZoomCommand(ZoomAction act)
	{
		// Any value other than Tele or Wide leaves the single entry null.
		var zoomAction = (int)act;
		var strarr = new String[1];
		switch(zoomAction)
		{
			case (int) ZoomAction.Tele:
				strarr[0] = String.Format(
			                  	"{0}cgi-bin/view/cammove.cgi?move=rZoomIn",
			                  	BaseUrl);
				break;
			case (int) ZoomAction.Wide:
				strarr[0] = String.Format(
			                  	"{0}cgi-bin/view/cammove.cgi?move=rZoomOut",
			                  	BaseUrl);
				break;
		}
		return strarr;
	}

	/// <summary>
	/// Returns a pair: element 0 sets the PTZ speed and element 1 names the direction, chosen from
	/// the signs (positive pan is right, positive tilt is up). Each nonzero speed maps to (10 +
	/// |s|) / 11 with integer division, which is |s|/11 rounded up: 1 gives 1, 11 gives 1, 12 gives
	/// 2 and 100 gives 10. The larger of the two mapped values is sent. If both speeds are zero, no
	/// branch matches and both entries stay null.
	/// </summary>
	private String[] GetMoveCommand(Int32 speedPan, Int32 speedTilt)
	{
		int tmpSpeedPan = 0;
		int tmpSpeedTilt = 0;
		if(speedPan != 0)
		{
			tmpSpeedPan = (10 + Math.Abs(speedPan)) / 11;
		}
		if(speedTilt != 0)
		{
			tmpSpeedTilt = (10 + Math.Abs(speedTilt)) / 11;
		}
		var strarr = new String[2];
		if(speedPan > 0 && speedTilt > 0)
		{
			strarr[0] = String.Format(								
								"{0}cgi-bin/view/ptzspeed.cgi?speed={1}", BaseUrl, Math.Max(tmpSpeedPan, tmpSpeedTilt));
			strarr[1] = String.Format(
								"{0}cgi-bin/view/cammove.cgi?move=rightup", BaseUrl);
		}
		else if(speedPan > 0 && speedTilt < 0)
		{
			strarr[0] = String.Format(
								"{0}cgi-bin/view/ptzspeed.cgi?speed={1}",
								BaseUrl, Math.Max(tmpSpeedPan, tmpSpeedTilt));
			strarr[1] = String.Format(
								"{0}cgi-bin/view/cammove.cgi?move=rightdown", BaseUrl);
		}
		else if(speedPan < 0 && speedTilt > 0)
		{
			strarr[0] = String.Format(								
								"{0}cgi-bin/view/ptzspeed.cgi?speed={1}",
								BaseUrl, Math.Max(tmpSpeedPan, tmpSpeedTilt));
			strarr[1] = String.Format(								
								"{0}cgi-bin/view/cammove.cgi?move=leftup", BaseUrl);
		}
		else if(speedPan < 0 && speedTilt < 0)
		{
			strarr[0] = String.Format(								
								"{0}cgi-bin/view/ptzspeed.cgi?speed={1}",
								BaseUrl, Math.Max(tmpSpeedPan, tmpSpeedTilt));
			strarr[1] = String.Format(								
								"{0}cgi-bin/view/cammove.cgi?move=leftdown", BaseUrl);
		}
		else if(speedPan > 0 && speedTilt == 0)
		{
			strarr[0] = String.Format(
								"{0}cgi-bin/view/ptzspeed.cgi?speed={1}",
								BaseUrl, Math.Max(tmpSpeedPan, tmpSpeedTilt));
			strarr[1] = String.Format(
								"{0}cgi-bin/view/cammove.cgi?move=right", BaseUrl);
		}
		else if(speedPan < 0 && speedTilt == 0)
		{
			strarr[0] = String.Format(
								"{0}cgi-bin/view/ptzspeed.cgi?speed={1}",
								BaseUrl, Math.Max(tmpSpeedPan, tmpSpeedTilt));
			strarr[1] = String.Format(								
								"{0}cgi-bin/view/cammove.cgi?move=left", BaseUrl);
		}
		else if(speedPan == 0 && speedTilt > 0)
		{
			strarr[0] = String.Format(
								"{0}cgi-bin/view/ptzspeed.cgi?speed={1}",
								BaseUrl, Math.Max(tmpSpeedPan, tmpSpeedTilt));
			strarr[1] = String.Format(
								"{0}cgi-bin/view/cammove.cgi?move=up", BaseUrl);
		}
		else if(speedPan == 0 && speedTilt < 0)
		{
			strarr[0] = String.Format(								
								"{0}cgi-bin/view/ptzspeed.cgi?speed={1}",
								BaseUrl, Math.Max(tmpSpeedPan, tmpSpeedTilt));
			strarr[1] = String.Format(								
								"{0}cgi-bin/view/cammove.cgi?move=down", BaseUrl);
		}
		return strarr;
	}

	#endregion
}
