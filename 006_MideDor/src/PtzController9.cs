using System;
using Gardalor.IpDevices.PTZ;
using Basic.Device.Ptz.Enums;

/// <summary>
/// Класс для управления PTZ (PanTiltControl)
/// </summary>
public class PtzController9 : PtzControllerBase
{
	/// <summary>
	/// Worker running the continuous-move request loop; non-null means a continuous move is in
	/// progress, and Stop and CleanUp dispose it and set it back to null.
	/// </summary>
	private ThreadHelper _lw;
	/// <summary>
	/// Request object shared with that worker; ContinuousMove swaps its command under
	/// CriticalSection instead of starting a second worker.
	/// </summary>
	private PresetRequest _clw;

	#region .ctor

	public PtzController9( string logAddress, string logLogin, string logPasswd )
		: base( logAddress, logLogin, logPasswd )
	{
	}

	#endregion

	public override void CleanUp()
	{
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
	public override void LoadPresets()
	{
		var mlist = new System.Collections.Generic.List<String>();
		var fileVideo = CameraHttpClient3.ReadHtmlPageFromUrl(MakeLink(),
		                                                  String.Format(
		                                                  	"{0}cgi-bin/view/index.cgi",
		                                                  	GetCameraPortString()));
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
				// Only the first matching select is read; the outer loop ends after it.
				break;
			}
		}
		Presets = new string[mlist.Count];
		mlist.CopyTo(Presets);
		PtzCapabilities2.ZoomSupports = true;
		PtzCapabilities2.HomePositionSupports = true;
		PtzCapabilities2.ContiniousZoomSupports = true;
		PtzCapabilities2.SupportedStepMoveDirections = (PanTiltDirection.Up | PanTiltDirection.Down | PanTiltDirection.Left | PanTiltDirection.Right |
		                                            PanTiltDirection.UpLeft | PanTiltDirection.UpRight | PanTiltDirection.DownLeft | PanTiltDirection.DownRight);
	}

	/// <summary>
	/// Позиции для сохраненных поворотов
	/// </summary>
	public override string[] GetPresetsNames()
	{
		return Presets;
	}

	/// <summary>
	/// Метод, в котором устройственно-специфичным образом переходит на позицию определенную 
	/// предустановленной позицией
	/// </summary>
	public override void SetPresetPosition(int position)
	{
		var activeRecordUrl = String.Format(
			                  	"{0}cgi-bin/view/cammove.cgi?gotoPresetPoint={1}",
			                  	GetCameraPortString(),
			                  	Presets[position]);
		CameraHttpClient3.SendRequest(MakeLink(), activeRecordUrl);
	}

	/// <summary>
	/// Перейти на "домашнюю" позицию камеры
	/// </summary>
	public override void MoveToHome()
	{
		var activeRecordUrl = String.Format(
			                  	"{0}cgi-bin/view/cammove.cgi?move=home",
			                  	GetCameraPortString());
		CameraHttpClient3.SendRequest(MakeLink(), activeRecordUrl);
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
		// Only element 0 is sent, which is the speed request; the direction request in element 1
		// is left out here.
		var strarr = GetMoveCommand(speedPan, speedTilt);
		CameraHttpClient3.SendRequest(MakeLink(), strarr[0]);				
	}

	/// <summary>
	/// Перемещение без остановки. Продолжается до получения следующей команды управления.
	/// </summary>
	/// <param name="speedPan">Положительные значения - направо</param>
	/// <param name="speedTilt">Положительные значения - вверх</param>
	protected override void ContinuousMove(int speedPan, int speedTilt)
	{			
		// The first call starts the worker with both URLs. Later calls only replace the URL pair
		// under the lock, so a change of direction reuses the same worker.
		var strarr = GetMoveCommand(speedPan, speedTilt);
		if( _lw == null )
		{
			_clw = new PresetRequest(MakeLink(), strarr);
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
		var strarr = GetZoomCommand(ZoomAction.In);
		CameraHttpClient3.SendRequest(MakeLink(), strarr[0]);				
	}

	/// <summary>
	/// Шаг удаления
	/// </summary>
	public override void StepZoomOut(int zoomStepCount)
	{
		var strarr = GetZoomCommand(ZoomAction.Out);
		CameraHttpClient3.SendRequest(MakeLink(), strarr[0]);				
	}

	/// <summary>
	/// Начать приближение
	/// </summary>
	protected override void ContinuousZoomIn(int zoomStepCount)
	{
		var strarr = GetZoomCommand(ZoomAction.In);
		CameraHttpClient3.SendRequest(MakeLink(), strarr[0]);
		// The 500 ms wait holds the caller after the zoom request is sent.
		ThreadHelper.Wait(500);
	}

	/// <summary>
	/// Начать удаление
	/// </summary>
	protected override void ContinuousZoomOut(int zoomStepCount)
	{
		var strarr = GetZoomCommand(ZoomAction.Out);
		CameraHttpClient3.SendRequest(MakeLink(), strarr[0]);
		ThreadHelper.Wait(500);
	}

	#endregion
	#region Internals

	/// <summary>
	/// Returns a one-element array so it has the same shape as GetMoveCommand. Any action other
	/// than In or Out leaves the element null.
	/// </summary>
	private String[] GetZoomCommand(ZoomAction act)
	{
		var zoomAction = (int)act;
		var strarr = new String[1];
		switch(zoomAction)
		{
			case (int) ZoomAction.In:
				strarr[0] = String.Format(
			                  	"{0}cgi-bin/view/cammove.cgi?move=rZoomIn",
			                  	GetCameraPortString());
				break;
			case (int) ZoomAction.Out:
				strarr[0] = String.Format(
			                  	"{0}cgi-bin/view/cammove.cgi?move=rZoomOut",
			                  	GetCameraPortString());
				break;
		}
		return strarr;
	}

	/// <summary>
	/// Builds [speed URL, direction URL]. Each nonzero speed maps to ceil(|v|/11), for example 1
	/// gives 1, 11 gives 1, 12 gives 2 and 100 gives 10, and the larger axis value is used. When
	/// both speeds are 0 no branch matches, so both elements stay null.
	/// </summary>
	private String[] GetMoveCommand(Int32 speedPan, Int32 speedTilt)
	{
		int tmpSpeedPan = 0;
		int tmpSpeedTilt = 0;
		if(speedPan != 0)
		{
			// Integer division rounds up, so every nonzero input gives a speed of at least 1.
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
								"{0}cgi-bin/view/ptzspeed.cgi?speed={1}", GetCameraPortString(), Math.Max(tmpSpeedPan, tmpSpeedTilt));
			strarr[1] = String.Format(
								"{0}cgi-bin/view/cammove.cgi?move=rightup", GetCameraPortString());
		}
		else if(speedPan > 0 && speedTilt < 0)
		{
			strarr[0] = String.Format(
								"{0}cgi-bin/view/ptzspeed.cgi?speed={1}",
								GetCameraPortString(), Math.Max(tmpSpeedPan, tmpSpeedTilt));
			strarr[1] = String.Format(
								"{0}cgi-bin/view/cammove.cgi?move=rightdown", GetCameraPortString());
		}
		else if(speedPan < 0 && speedTilt > 0)
		{
			strarr[0] = String.Format(								
								"{0}cgi-bin/view/ptzspeed.cgi?speed={1}",
								GetCameraPortString(), Math.Max(tmpSpeedPan, tmpSpeedTilt));
			strarr[1] = String.Format(								
								"{0}cgi-bin/view/cammove.cgi?move=leftup", GetCameraPortString());
		}
		else if(speedPan < 0 && speedTilt < 0)
		{
			strarr[0] = String.Format(								
								"{0}cgi-bin/view/ptzspeed.cgi?speed={1}",
								GetCameraPortString(), Math.Max(tmpSpeedPan, tmpSpeedTilt));
			strarr[1] = String.Format(								
								"{0}cgi-bin/view/cammove.cgi?move=leftdown", GetCameraPortString());
		}
		else if(speedPan > 0 && speedTilt == 0)
		{
			strarr[0] = String.Format(
								"{0}cgi-bin/view/ptzspeed.cgi?speed={1}",
								GetCameraPortString(), Math.Max(tmpSpeedPan, tmpSpeedTilt));
			strarr[1] = String.Format(
								"{0}cgi-bin/view/cammove.cgi?move=right", GetCameraPortString());
		}
		else if(speedPan < 0 && speedTilt == 0)
		{
			strarr[0] = String.Format(
								"{0}cgi-bin/view/ptzspeed.cgi?speed={1}",
								GetCameraPortString(), Math.Max(tmpSpeedPan, tmpSpeedTilt));
			strarr[1] = String.Format(								
								"{0}cgi-bin/view/cammove.cgi?move=left", GetCameraPortString());
		}
		else if(speedPan == 0 && speedTilt > 0)
		{
			strarr[0] = String.Format(
								"{0}cgi-bin/view/ptzspeed.cgi?speed={1}",
								GetCameraPortString(), Math.Max(tmpSpeedPan, tmpSpeedTilt));
			strarr[1] = String.Format(
								"{0}cgi-bin/view/cammove.cgi?move=up", GetCameraPortString());
		}
		else if(speedPan == 0 && speedTilt < 0)
		{
			strarr[0] = String.Format(								
								"{0}cgi-bin/view/ptzspeed.cgi?speed={1}",
								GetCameraPortString(), Math.Max(tmpSpeedPan, tmpSpeedTilt));
			strarr[1] = String.Format(								
								"{0}cgi-bin/view/cammove.cgi?move=down", GetCameraPortString());
		}
		return strarr;
	}

	#endregion
}
