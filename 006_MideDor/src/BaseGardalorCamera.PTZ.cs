using System;
using System.Drawing;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Управление PTZ камер Gardalor
/// </summary>
public class PtzController4 : PtzControllerBase
{
	#region Закрытые поля.
	/// Признак выключенного автофокуса
	private bool _autoFocusDisabled;
	#endregion

	#region Инициализация.
	/// <summary>
	/// The base class receives 20 seconds for the home move.
	/// </summary>
	public PtzController4(ConnectionParameters conParams)
		: base(conParams)
	{
		SetSecondsPerPlaceHome(20);
	}
	#endregion
	#region Открытые методы.
	#region Базовая реализация.
	/// Задает возможности PTZ камеры
	public override void Reinitialization()
	{
		// По умолчанию
		_autoFocusDisabled = false;

		// Задаем основные возможности
		Capabilities.MoveToSupports = true;
		// Zoom, manual focus and auto focus are set true in one chained assignment.
		Capabilities.ZoomSupports =
			Capabilities.ManualFocusSupports =
			Capabilities.AutoFocusSupports = true;
		// Continuous zoom and focus are reported so that the Continuous* and Stop* overrides below
		// get used.
		Capabilities.ContiniousZoomSupports = true;
		Capabilities.ContiniousFocusSupports = true;
		// The home position maps to preset 0, which the camera receives as preset number 1.
		Capabilities.HomePositionSupports = true;
	}
	/// Получает имена пресетов камеры
	public override String[] GetPresetsNames()
	{
		// The preset names come from the base class; this controller does not query the camera for
		// them.
		return
			PresetNames;
	}

	/// Переходит в положение пресета
	public override void SetPresetPosition(int preset)
	{
		// Создаем и выполняем запрос
		HttpDeviceHelper.GetTextWithOptions(
			Credentials,
			String.Format(
				"{0}cgi-bin/com/ptz.cgi?gotoserverpresetno={1}",
				BaseUrl,
				preset + 1),
			false, true, null, "\r\n", false, 15000);
	}

	/// <summary>
	/// Home is implemented as going to the first preset.
	/// </summary>
	public override void MoveToHome()
	{
		// The camera numbers presets from 1, so index 0 becomes gotoserverpresetno=1.
		SetPresetPosition(0);
	}

	/// Переходит к позиции
	/// <summary>
	/// Перемещает камеру в положение, отвечающее центру изображения, не меняя масштаб
	/// </summary>
	/// <param name="point">Центр изображения</param>
	/// <param name="outFrameSize">Размер, к которому приведена точка</param>
	public override void MoveTo(Point point, Size outFrameSize)
	{
		// Размер картинки, с которой мы работаем
		const Int32 imageW = 472;
		// These dimensions must match the imagewidth and imageheight values sent in the request
		// below.
		const Int32 imageH = 378;

		// Масштабируем координаты к размерам картинки
		var x = imageW*point.X/outFrameSize.Width;
		// Integer division drops fractions; for example Y 540 on a height of 1080 gives
		// 378*540/1080 = 189.
		var y = imageH*point.Y/outFrameSize.Height;

		// Создаем и выполняем запрос
		HttpDeviceHelper.GetTextWithOptions(
			Credentials,
			String.Format(
				"{0}cgi-bin/com/ptz.cgi?center={1},{2}&imageheight=378&imagewidth=472",
				BaseUrl,
				x,
				y),
			false, true, null, "\r\n", false, 15000);
	}
	#endregion

	#region Команда остановки.
	/// <summary>
	/// Zero pan and tilt speeds stop the movement.
	/// </summary>
	protected override void ResetPanTilt()
	{
		// Создаем и выполняем запрос
		HttpDeviceHelper.GetTextWithOptions(
			Credentials,
			String.Format(
				"{0}cgi-bin/com/ptz.cgi?continuouspantiltmove=0,0",
				BaseUrl),
			false, true, null, "\r\n", false, 15000);
	}

	/// <summary>
	/// A zoom speed of zero stops the zoom.
	/// </summary>
	protected override void ResetZoom()
	{
		// Создаем и выполняем запрос
		HttpDeviceHelper.GetTextWithOptions(
			Credentials,
			String.Format(
				"{0}cgi-bin/com/ptz.cgi?continuouszoommove=0",
				BaseUrl),
			false, true, null, "\r\n", false, 15000);
	}

	/// <summary>
	/// A focus speed of zero stops the focus.
	/// </summary>
	protected override void ResetFocus()
	{
		// Создаем и выполняем запрос
		HttpDeviceHelper.GetTextWithOptions(
			Credentials,
			String.Format(
				"{0}cgi-bin/com/ptz.cgi?continuousfocusmove=0",
				BaseUrl),
			false, true, null, "\r\n", false, 15000);
	}
	#endregion
	#region Команда движения.
	/// <summary>
	/// Positive and negative values set the direction, passed through unchanged.
	/// </summary>
	protected override void MoveContinuous(int x, int y)
	{
		// Создаем и выполняем запрос
		HttpDeviceHelper.GetTextWithOptions(
			Credentials,
			String.Format(
				"{0}cgi-bin/com/ptz.cgi?continuouspantiltmove={1},{2}",
				BaseUrl,
				x,
				y),
			false, true, null, "\r\n", false, 15000);
	}

	/// <summary>
	/// A positive speed zooms in; ZoomOut sends the same speed negated.
	/// </summary>
	protected override void ZoomInContinuous(int speed)
	{
		// Создаем и выполняем запрос
		HttpDeviceHelper.GetTextWithOptions(
			Credentials,
			String.Format(
				"{0}cgi-bin/com/ptz.cgi?continuouszoommove={1}",
				BaseUrl,
				speed),
			false, true, null, "\r\n", false, 15000);
	}

	/// <summary>
	/// A minus sign is put in front, so the speed is expected to be non-negative; a negative value
	/// would produce "--".
	/// </summary>
	protected override void ZoomOutContinuous(int speed)
	{
		// Создаем и выполняем запрос
		HttpDeviceHelper.GetTextWithOptions(
			Credentials,
			String.Format(
				"{0}cgi-bin/com/ptz.cgi?continuouszoommove=-{1}",
				BaseUrl,
				speed),
			false, true, null, "\r\n", false, 15000);
	}
	#endregion
	#region Автофокус.
	/// устанавливает режим автокалибровки объектива
	public override void SetAutoFocus()
	{
		// Признак, автофокус включен
		_autoFocusDisabled = false;

		// Команда для 3х камер
		SetServicesFocusMode("on");

		// Команда автоматического режима
		HttpDeviceHelper.GetTextWithOptions(
			Credentials,
			String.Format(
				"{0}cgi-bin/ptz_3x.cgi?autofocus=zoomaf",
				BaseUrl),
			false, true, null, "\r\n", false, 15000);

		// Команда для мотор-зум
		HttpDeviceHelper.GetTextWithOptions(
			Credentials,
			String.Format(
				"{0}cgi-bin/ptz_mot.cgi?autofocus=caliaf",
				BaseUrl),
			false, true, null, "\r\n", false, 15000);
	}
	#endregion
	#region Manual-управление.
	/// "Наезжает" на объект
	protected override void FocusNearContinuous(int speed)
	{
		// Если автофокус не выключен, выключим его
		if (!_autoFocusDisabled)
			// Команда для 3х камер
			SetServicesFocusMode("off");

		// Создаем и выполняем запрос
		HttpDeviceHelper.GetTextWithOptions(
			Credentials,
			String.Format(
				"{0}cgi-bin/com/ptz.cgi?continuousfocusmove=-{1}",
				BaseUrl,
				speed),
			false, true, null, "\r\n", false, 15000);
	}
	/// "Отъезжает" от объекта
	protected override void FocusFarContinuous(int speed)
	{
		// Если автофокус не выключен, выключим его
		if (!_autoFocusDisabled)
			// Команда для 3х камер
			SetServicesFocusMode("off");

		// Создаем и выполняем запрос
		HttpDeviceHelper.GetTextWithOptions(
			Credentials,
			String.Format(
				"{0}cgi-bin/com/ptz.cgi?continuousfocusmove={1}",
				BaseUrl,
				speed),
			false, true, null, "\r\n", false, 15000);
	}
	#endregion
	#endregion

	#region Вспомогательные методы.
	/// Включает и выключает auto focus запросами к ptz.cgi
	private void SetServicesFocusMode(String mode)
	{
		// Создаем и выполняем запрос
		HttpDeviceHelper.GetTextWithOptions(
			Credentials,
			String.Format(
				"{0}cgi-bin/com/ptz.cgi?autofocus={1}",
				BaseUrl,
				mode),
			false, true, null, "\r\n", false, 15000);
	}
	#endregion
}
