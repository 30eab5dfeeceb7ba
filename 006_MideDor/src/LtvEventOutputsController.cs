using System;
using System.Collections.Generic;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.DigitalOutputs;

/// <summary>
/// Control Digital Output state
/// </summary>
internal class LtvEventOutputsController : DigitalOutputsControllerBase
{
  private readonly LtvCameraClient _cameraClient;

  private string _setPrefix;

  #region ================================================================================================

  public LtvEventOutputsController(ConnectionParameters conParams)
    : base(conParams)
  {
    _cameraClient =
      new LtvCameraClient(conParams, null);
  }

  /// <summary>
  /// Определяет поддерживаемые контроллером возможности и
  /// заполняет соответствующий класс
  /// </summary>
  public override void Reinitialization()
  {
    // Same choice as CameraClient's own key selection; both hinge on the client's cached firmware
    // probe.
    var commandStruct =
      _cameraClient.IsFirmwareReady
      ? AlarmOutputKeys.CameraAlarmOutput
      : AlarmOutputKeys.ModernAlarmOutput;
    // Reinitialization must run before SetOutput; otherwise the prefix is null and only "on"
    // or "off" is sent.
    _setPrefix = commandStruct.SetPrefix;

    string contextResult = _cameraClient.GetAlarmOutputsState();

    //--- Если данный контроллер не поддерживается, то возвращают невалидный/invalid
    //--- response, тогда OutputsStatesRequestSupported=false. Детекция ответного значения
    Capabilities.OutputsStatesRequestSupported =
      contextResult.IndexOf("invalid", StringComparison.InvariantCultureIgnoreCase) == -1 &&
      contextResult.IndexOf("ok", StringComparison.InvariantCultureIgnoreCase) != -1;
  }

  /// <summary>
  /// Получить состояния каждого вывода
  /// </summary>
  public override List<DigitalPort> GetOutputsStates()
  {
    List<DigitalPort> collectionList = new List<DigitalPort>();

    string outputState =
      _cameraClient.GetAlarmOutputsState();
    // With no match, Value is empty, and anything other than "on" reads as state 0.
    string outputStateString = OutputStateRegex.Match(outputState).Value;

    // A single output, index 0, is reported.
    collectionList.Add(new DigitalPort(0,
      outputStateString.Equals("on", StringComparison.InvariantCultureIgnoreCase) ? 1 : 0));

    return collectionList;
  }

  public override void SetOutput(int outputIndex, int stateValue)
  {
    // Any non-zero state means "on".
    string outValue = stateValue == 0 ? "off" : "on";
    string cameraJsonCommand = string.Concat(_setPrefix, outValue);

    string answer =
      _cameraClient.SendSetCommand(cameraJsonCommand);

    if (string.IsNullOrEmpty(answer))
    {
      throw new DigitalOutputsControllerException("LTV-T-Series: Ошибка при изменении состояния тревожного выхода");
    }
  }

  #endregion

  #region ================================================================================================

  private static readonly System.Text.RegularExpressions.Regex OutputStateRegex =
    new System.Text.RegularExpressions.Regex(@"(?<=event\.alarm\.output\.status"":\[""ok"",\s*"")\w+");

  #endregion
}
