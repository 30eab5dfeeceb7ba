using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.DigitalOutputs;

/// <summary>
/// Контроллер цифровых выходов камер Gardalor
/// </summary>
internal class GardalorCameraEmulator : DigitalOutputsControllerBase
{
	#region Объявления.
	/// Идентификатор потока выполнения, полученный из контекста Macroscop
	private string _threadId;
	/// Делегат для получения ThreadId при запуске с платформы Macroscop
	private readonly Func<string> _getThreadId;
	#endregion

	#region Константы.
	/// URL команды установки состояния цифрового выхода 
	private const string _relayOutUrl = "/RelayOut.set?RELAYOUT[0]={0}&THREAD_ID={1}";
	/// URL команды получения состояний цифровых выходов (RelayOutA=[0]
	private const string _relayOutStatusUrl = "/info.get?RelayOutStatus";
	#endregion

	#region Конструируемые.
	/// Основной конструктор
	/// <summary>
	/// Конструирует экземпляр контроллера с заданными параметрами соединения
	/// </summary>
	/// <param name="getThreadId">Делегат для получения ThreadId при запуске с платформы Macroscop</param>
	/// <param name="conParams">Параметры соединения</param>
	public GardalorCameraEmulator(Func<string> getThreadId, ConnectionParameters conParams)
		: base(conParams)
	{
		// Делегат для получения ThreadId
		_getThreadId = getThreadId;
	}
	#endregion

	#region Переопределяемые.
	/// Получение ThreadId
	public override void Reinitialization()
	{
		// Получаем ThreadId камеры
		_threadId = _getThreadId();
	}
	#endregion
	#region Учет цифровых выходов камеры.
	/// <summary>
	/// Получает возможности контроллера цифровых выходов в части получения их состояний
	/// </summary>
	/// <returns>Возможности контроллера в части получения состояний</returns>
	public override DigitalOutputsCapabilities GetCapabilities()
	{
		// Всегда возвращаем возможность просмотра состояния выходов
		Capabilities.OutputsStatesRequestSupported = true;
		// Возвращаем возможности контроллера
		return Capabilities;
	}
	/// <summary>
	/// Получает список состояний выходов контроллера
	/// </summary>
	/// <returns>Список из состояния единственного выхода</returns>
	/// <exception cref="DigitalOutputsControllerException">Операция не выполнена</exception>
	public override List<DigitalPort> GetOutputsStates()
	{
		// Создаем запрос на URL для получения состояния выходов камеры
		var f_cgiRequest = new RequestSettings(ConParams, _relayOutStatusUrl);
		// Status reads go as a plain GET, while relay writes below switch to POST; only channel 0
		// is ever reported.
		var f_request =
			WebRequestFactory.CreateGetRequest(
				f_cgiRequest);

		// Получаем строку очень похожую на RelayOutA=[0]
		var f_responce =
			CommandExecutor.DownloadString(
				f_request, null, null, null);
		// A null or empty reply means the request failed, so the controller error is raised
		// instead of returning an empty list.
		if (String.IsNullOrEmpty(f_responce))
		{
			// Кидаем exception контроллера
			throw
				new DigitalOutputsControllerException(
					"Некорректный ответ камеры при попытке получения состояний цифровых выходов");
		}
		// Получаем подстроку
		var f_match = Regex.Match(f_responce, @"(?<=RelayOutA=\[)\d+");
		// Если значение не найдено
		if (String.IsNullOrEmpty(f_match.Value))
		{
			// Кидаем exception контроллера
			throw
				new DigitalOutputsControllerException(
					"Не удалось распарсить ответ камеры и получить состояния цифровых выходов ");
		}
		// Возвращаем состояние выхода
		return new List<DigitalPort>
		                   {
		                   	new DigitalPort(0,Int32.Parse(f_match.Value))
		                   };
	}
	/// <summary>
	/// Изменяет состояние заданного цифрового выхода
	/// </summary>
	/// <param name="outputChannelId">Идентификатор канала вывода</param>
	/// <param name="enabled">Требуемое состояние цифрового выхода</param>
	/// <exception cref="DigitalOutputsControllerException">Операция не выполнена</exception>
	public override void SetOutput(int outputChannelId, int enabled)
	{
		// Cоздание URL команды для камер Gardalor с индикацией Thread Id
		var f_url = String.Format(_relayOutUrl, enabled, _threadId);
		
		// Создаем запрос на его базе
		var f_cgiRequest = new RequestSettings(ConParams, f_url);
		// The relay command is sent as POST; the status query above stays a GET.
		f_cgiRequest.SetPost(true);
		// The thread id is whatever the last Reinitialization call stored; before the first call it
		// is null and formats as an empty value in the URL.
		var f_request =
			WebRequestFactory.CreateGetRequest(
				f_cgiRequest);
	
		// Получаем ответ 
		var f_responce =
			CommandExecutor.DownloadString(
				f_request, null, null, null);
		// Ответ без признака успеха
		if (String.IsNullOrEmpty(f_responce) ||
		    f_responce.IndexOf("success",StringComparison.InvariantCultureIgnoreCase) == -1)
		{
			// Кидаем exception контроллера
			throw
				new DigitalOutputsControllerException(
					"Неудачная попытка изменения состояния цифрового выхода");
		}
	}
	#endregion
}
