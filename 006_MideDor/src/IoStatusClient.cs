using System;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Выполнитель запросов к устройству Dynacolor.
/// </summary>
public class IoStatusClient
{
  /// <summary>
  /// Shared by every instance and every request this class sends.
  /// </summary>
  private static readonly CgiWebClient ExecutionOptions = new CgiWebClient(false);

  /// <summary>
  /// Devices whose status page reports this version or later get the newer switching request;
  /// anything older, or with no readable version, gets the older one.
  /// </summary>
  private static readonly System.Version _requestSwitchingProtocolVersion = new System.Version(2018, 3, 18);

  private readonly ConnectionParameters _connectionParameters;
  /// <summary>
  /// Remains null until TryConnect succeeds, so SetLed only has a request template after a
  /// successful TryConnect.
  /// </summary>
  private string _relayControlRequest;

  /// <summary>
  /// Создает экземпляр объекта <see cref="IoStatusClient"/>.
  /// </summary>
  /// <param name="connectionParameters">Параметры подключения к устройству.</param>
  public IoStatusClient(ConnectionParameters connectionParameters)
  {
    _connectionParameters = connectionParameters;
  }

  /// <summary>
  /// Определяет протокол запросов к устройству.
  /// </summary>
  public bool TryConnect()
  {
    // An empty path requests the device root; an empty or null reply counts as no connection and
    // leaves the request template unset.
    var response = HttpRequestExecutor.ExecuteGetRequest(ExecutionOptions, _connectionParameters, String.Empty);
    if (String.IsNullOrEmpty(response))
    {
      return false;
    }

    // Both templates take the switch number at {0}, for example switch 2 gives
    // "/protect/leds.cgi?led=2".
    _relayControlRequest = IsNewRequestSwitchingProtocol() ? "/protect/leds.xml?led={0}&timeout=0" : "/protect/leds.cgi?led={0}";

    return true;
  }

  /// <summary>
  /// Отправляет запрос переключения тумблера с номером <paramref name="switchNumber"/>.
  /// </summary>
  /// <param name="switchNumber">Номер тумблера.</param>
  public void SetLed(int switchNumber)
  {
    // The request only names a switch number and carries no target state.
    var requestString = String.Format(_relayControlRequest, switchNumber);
    HttpRequestExecutor.ExecuteGetRequest(ExecutionOptions, _connectionParameters, requestString);
  }

  /// <summary>
  /// Получает информацию о состоянии тумблеров.
  /// </summary>
  public string GetStatusXml()
  {
    var response = HttpRequestExecutor.ExecuteGetRequest(ExecutionOptions, _connectionParameters, "/protect/status.xml");
    return response;
  }

  /// <summary>
  /// Определяет, имеет ли устройство новый протокол запросов.
  /// </summary>
  private bool IsNewRequestSwitchingProtocol()
  {
    var status = GetStatusXml();
    if (!IoStatusParser.TryParseVersion(status, out var version))
    {
      return false;
    }

    return version >= _requestSwitchingProtocolVersion;
  }
}
