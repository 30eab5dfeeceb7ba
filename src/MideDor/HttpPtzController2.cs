using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz;
using Basic.Device.Ptz.Enums;
using PtzMoveDirection = Basic.Device.Ptz.Enums.PtzMoveDirection;
using StringRequestContent = WebRequestData;

namespace MideDor
{
	/// <summary>
	/// Drives the camera over its HTTP API. Each continuous motion (pan/tilt, zoom, focus)
	/// remembers its start command code so the matching stop can be derived from it later.
	/// </summary>
	public class HttpPtzController2 : PtzControllerBase
	{
		/// <summary>
		/// Минимальная скорость движения.
		/// </summary>
		private const int MinSpeed = 1;

		/// <summary>
		/// Максимальная скорость движения.
		/// </summary>
		private const int MaxSpeed = 8;

		/// <summary>
		/// Значение, означающее отсутствие движения.
		/// </summary>
		private const int NoCommand = 0;

		/// <summary>
		/// Url API.
		/// </summary>
		private const string PtzControlUrl = "/LAPI/V1.0/Channel/0/PTZ/PTZCtrl";

		/// <summary>
		/// Шаблон PTZ команды.
		/// </summary>
		private const string PtzCommandTemplate = "Json={{\"PTZCmd\": {0}, \"Para1\": {1}, \"Para2\": {2}, \"Para3\": {3} }}";

		/// <summary>
		/// Объект управления предустановками PTZ.
		/// </summary>
		private readonly PtzPresetController _presetController;

		/// <summary>
		/// Код текущей команды движения PTZ.
		/// </summary>
		private int _moveCommand;

		/// <summary>
		/// Код текущей команды движения зума.
		/// </summary>
		private int _zoomCommand;

		/// <summary>
		/// Код текущей команды движения фокуса.
		/// </summary>
		private int _focusCommand;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="MideDor.HttpPtzController2"/>.
		/// </summary>
		/// <param name="conParams">Параметры подключения.</param>
		public HttpPtzController2(ConnectionParameters conParams)
			: base(conParams)
		{
			// Presets go through a separate controller built from the same connection parameters,
			// so preset calls share nothing with the motion state kept here.
			_presetController = new PtzPresetController(conParams);
		}

		/// <inheritdoc />
		public override void Reinitialization()
		{
			Capabilities.WipersControlSupports = true;
			Capabilities.ZoomSupports = true;
			Capabilities.ManualFocusSupports = true;
			Capabilities.ContiniousZoomSupports = true;
			Capabilities.ContiniousFocusSupports = true;
			Capabilities.MoveToSupports = true;
			Capabilities.AreaZoomSupports = true;
		}

		/// <inheritdoc />
		public override string[] GetPresetsNames()
		{
			var presetsNames = _presetController.GetPresets();
			return presetsNames;
		}

		/// <inheritdoc />
		public override void SetPresetPosition(int intPreset)
		{
			_presetController.GotoPreset(intPreset);
		}

		/// <inheritdoc />
		public override void MoveTo(Point p, Size screenSize)
		{
			// A zero-size rectangle at the clicked point makes the area-zoom request act as a
			// plain recentre on that point.
			Size size = new Size(0, 0);
			var rect = new Rectangle(p, size);
			AreaZoom(rect, screenSize);
		}

		/// <summary>
		/// The request body takes a midpoint, not a corner. For r = (100, 50, 40, 20) the midpoint
		/// sent is (120, 60) with lengths 40 and 20.
		/// </summary>
		public override void ShowRect(Rectangle r, Size screenSize)
		{
			int midPointX = r.X + r.Width / 2;
			int midPointY = r.Y + r.Height / 2;
			var point = new Point(midPointX, midPointY);
			var rect = new Rectangle(point, r.Size);
			AreaZoom(rect, screenSize);
		}

		/// <summary>
		/// Увеличивает указанную область изображения.
		/// </summary>
		/// <param name="r">Прямоугольник области.</param>
		/// <param name="screenSize">Размер экрана.</param>
		private void AreaZoom(Rectangle r, Size screenSize)
		{
			// The JSON is built by string formatting, so the numbers are written with the current
			// culture. Screen size is sent alongside so the camera can scale pixel coordinates.
			var jsonStringData = String.Format("{{\"MidPointX\":{0},\"MidPointY\":{1},\"LengthX\":{2}," +
																				 "\"LengthY\":{3},\"Width\":{4},\"Height\":{5}}}", r.X, r.Y, r.Size.Width, r.Size.Height, screenSize.Width, screenSize.Height);
			var stringContent = new StringRequestContent(jsonStringData);
			var reqParameters = new CgiRequest2(ConParams, "/LAPI/V1.0/Channel/0/PTZ/AreaZoomIn");
			HttpRequestHelper.ExecutePostRequestBody(_requestSender, reqParameters, stringContent);
		}

		/// <inheritdoc />
		/// <summary>
		/// Останавливает процесс PT/Zoom.
		/// </summary>
		/// <exception cref="T:Basic.Device.Ptz.PtzControllerException">Ошибка при выполнении PTZ запроса.</exception>
		protected override void ResetPanTilt()
		{
			// Если движение уже прекращено, то ничего не делаем
			if (_moveCommand == NoCommand)
				return;

			// Высчитываем значение подкоманды PTZ для требуемого направления
			var stopDirection = _moveCommand - 1;

			// The stop code is the start code minus one, e.g. 1026 becomes 1025. Every start code
			// in this class follows that pairing, so a new direction needs a code whose
			// predecessor stops it.
			SendPtzCommand(stopDirection);
			// This is cleared only after the send succeeds. If the stop request throws, the
			// command stays set and a later stop retries it.
			_moveCommand = NoCommand;
		}

		/// <inheritdoc />
		/// <summary>
		/// Останавливает процесс управлением Zoom.
		/// </summary>
		/// <exception cref="T:Basic.Device.Ptz.PtzControllerException">Ошибка при выполнении PTZ запроса.</exception>
		protected override void ResetZoom()
		{
			// Если движение уже прекращено, то ничего не делаем
			if (_zoomCommand == NoCommand)
				return;

			// Высчитываем значение подкоманды PTZ для требуемого направления
			var stopDirection = _zoomCommand - 1;

			SendPtzCommand(stopDirection);
			_zoomCommand = NoCommand;
		}

		/// <inheritdoc />
		/// <summary>
		/// Останавливает процесс управления Focus.
		/// </summary>
		/// <exception cref="T:Basic.Device.Ptz.PtzControllerException">Ошибка при выполнении PTZ запроса.</exception>
		protected override void ResetFocus()
		{
			// Если движение уже прекращено, то ничего не делаем
			if (_focusCommand == NoCommand)
				return;

			// Высчитываем значение подкоманды PTZ для требуемого направления
			var stopDirection = _focusCommand - 1;

			SendPtzCommand(stopDirection);
			_focusCommand = NoCommand;
		}

		/// <inheritdoc />
		/// <summary>
		/// Начинать двигаться.
		/// </summary>
		/// <param name="panDirection">Панорамное направление.</param>
		/// <param name="tiltDirection">Наклонное направление.</param>
		/// <exception cref="T:Basic.Device.Ptz.PtzControllerException">Ошибка при выполнении PTZ запроса.</exception>
		protected override void MoveContinuous(int panDirection, int tiltDirection)
		{
			var panSpeed = 0;
			var tiltSpeed = 0;

			var bPtzDir = PtzCommandHelper.GetMoveDirection(panDirection, tiltDirection);
			var ptzCmd = GetPtzCommand(bPtzDir);
			// This is recorded before the request is sent, so a failed start still leaves a
			// command that a later stop will send.
			_moveCommand = ptzCmd;

			if (bPtzDir.HasFlag(PtzMoveDirection.Up) || bPtzDir.HasFlag(PtzMoveDirection.Down))
			{
				// The speeds 1 and 8 repeat MinSpeed and MaxSpeed. An axis not involved in the
				// direction keeps speed 0.
				tiltSpeed = ScaleSpeed(tiltDirection, 8, 1);
			}
			if (bPtzDir.HasFlag(PtzMoveDirection.Left) || bPtzDir.HasFlag(PtzMoveDirection.Right))
			{
				panSpeed = ScaleSpeed(panDirection, 8, 1);
			}
			// Para1 carries the pan speed and Para2 the tilt speed.
			SendPtzCommand(ptzCmd, panSpeed, tiltSpeed);
		}

		/// <inheritdoc />
		/// <summary>
		/// Управляет Zoom.
		/// </summary>
		/// <param name="zoomDirection">Направление движения значения Zoom. 1 - значение Zoom уменьшается</param>
		/// <exception cref="T:Basic.Device.Ptz.PtzControllerException">Ошибка при выполнении PTZ запроса.</exception>
		protected override void ZoomOutContinuous(int zoomDirection)
		{
			// 770 stops as 769 through StopZoom. The direction value goes out as Para1, the speed
			// parameter.
			_zoomCommand = 770;
			SendPtzCommand(770, zoomDirection);
		}

		/// <inheritdoc />
		/// <summary>
		/// Управляет Zoom.
		/// </summary>
		/// <param name="zoomDirection">Направление движения значения Zoom. 1 - значение Zoom увеличивается</param>
		/// <exception cref="T:Basic.Device.Ptz.PtzControllerException">Ошибка при выполнении PTZ запроса.</exception>
		protected override void ZoomInContinuous(int zoomDirection)
		{
			// 772 stops as 771 through StopZoom.
			_zoomCommand = 772;
			SendPtzCommand(772, zoomDirection);
		}

		/// <inheritdoc />
		/// <summary>
		/// Фокусируется на ближайшую точку.
		/// </summary>
		/// <param name="focusDirection">Направление движения фокуса.</param>
		/// <exception cref="T:Basic.Device.Ptz.PtzControllerException">Ошибка при выполнении PTZ запроса.</exception>
		protected override void FocusNearContinuous(int focusDirection)
		{
			// 514 stops as 513 through StopFocus.
			_focusCommand = 514;
			SendPtzCommand(514, focusDirection);
		}

		/// <inheritdoc />
		/// <summary>
		/// Фокусируется на бесконечность точку.
		/// </summary>
		/// <param name="focusDirection">Направление движения фокуса.</param>
		/// <exception cref="T:Basic.Device.Ptz.PtzControllerException">Ошибка при выполнении PTZ запроса.</exception>
		protected override void FocusFarContinuous(int focusDirection)
		{
			// 516 stops as 515 through StopFocus.
			_focusCommand = 516;
			SendPtzCommand(516, focusDirection);
		}

		/// <inheritdoc />
		/// <summary>
		/// Включает стеклоочиститель камеры
		/// </summary>
		/// <exception cref="T:Basic.Device.Ptz.PtzControllerException">Ошибка при выполнении PTZ запроса.</exception>
		public override void TurnOnWiper()
		{
			// The wiper commands are one-shot and keep no state, so no stop code is derived for
			// them.
			SendPtzCommand(2561);
		}

		/// <inheritdoc />
		/// <summary>
		/// Выключает стеклоочиститель камеры
		/// </summary>
		/// <exception cref="T:Basic.Device.Ptz.PtzControllerException">Ошибка при выполнении PTZ запроса.</exception>
		public override void TurnOffWiper()
		{
			SendPtzCommand(2562);
		}

		/// <summary>
		/// Выполняет PTZ запрос с указанными параметрами.
		/// </summary>
		/// <param name="ptzCommand">Подкоманда PTZ.</param>
		/// <param name="para1">Параметр №1.</param>
		/// <param name="para2">Параметр №2.</param>
		/// <param name="para3">Параметр №3.</param>
		/// <exception cref="T:Basic.Device.Ptz.PtzControllerException">Ошибка при выполнении PTZ запроса.</exception>
		protected virtual void SendPtzCommand(int ptzCommand, int para1 = 0, int para2 = 0, int para3 = 0)
		{
			var jsonParam = String.Format(PtzCommandTemplate, ptzCommand, para1, para2, para3);
			var reqParameters = new CgiRequest2(ConParams, PtzControlUrl);
			var messageBase = WebRequestFactory.CreatePostRequest(reqParameters);
			var stringContent = new StringRequestContent(jsonParam);
			var responseText = CgiExecutor.ExecuteText(messageBase, stringContent);
			var resultCode = GetStatus(responseText);
			// Any status other than exactly "Succeed" counts as failure, including the empty
			// string GetStatus returns when the response has no StatusString field.
			if (!resultCode.Equals("Succeed"))
			{
				Logger.Log("Ошибка при выполнении PTZ запроса. Response: " + resultCode + ". Full response: " + responseText);
				throw new PtzControllerException("Ошибка при выполнении PTZ запроса");
			}
		}

		/// <summary>
		/// Возвращает код ptz команды.
		/// </summary>
		/// <param name="dir">Направление движения.</param>
		/// <returns>Код ptz команды.</returns>
		/// <exception cref="T:Basic.Device.Ptz.PtzControllerException">Некорректное направление движения.</exception>
		private static int GetPtzCommand(PtzMoveDirection dir)
		{
			// Only single and diagonal directions are mapped. No direction, or opposing flags such
			// as Up with Down, throws.
			switch (dir)
			{
				case PtzMoveDirection.Up:
					return 1026;
				case PtzMoveDirection.Down:
					return 1028;
				case PtzMoveDirection.Left:
					return 1284;
				case PtzMoveDirection.Right:
					return 1282;
				case PtzMoveDirection.Up | PtzMoveDirection.Left:
					return 1794;
				case PtzMoveDirection.Down | PtzMoveDirection.Left:
					return 1796;
				case PtzMoveDirection.Up | PtzMoveDirection.Right:
					return 2050;
				case PtzMoveDirection.Down | PtzMoveDirection.Right:
					return 2052;
				default:
					throw new PtzControllerException("Некорректное направление движения");
			}
		}

		/// <summary>
		/// Регулярное выражение для статуса ответа.
		/// </summary>
		private static readonly Regex StatusRegex = new Regex("\"StatusString\"\\s*:\\s*\"(?<status>\\w+(\\s*\\w*)*)\"\\s*,");

		/// <summary>
		/// Возвращает статус.
		/// </summary>
		/// <param name="response">Объект ответа.</param>
		/// <returns>Статус.</returns>
		internal static string GetStatus(string response)
		{
			// When nothing matches, the named group is empty, so this returns an empty string
			// rather than null.
			var match = StatusRegex.Match(response);

			var status = match.Groups["status"].Value;
			return status;
		}

		/// <summary>
		/// Объект класса <see cref="HttpRequestSender"/>.
		/// </summary>
		private static readonly CgiWebClient _requestSender = new CgiWebClient();
	}
}
