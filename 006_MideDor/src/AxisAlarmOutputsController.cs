/*
 * Controls a device's digital alarm outputs through HTTP CGI requests built from the base class's
 * ConParams, WebRequestFactory and CommandExecutor. Reinitialization downloads the output
 * parameter list and stores the output count. GetOutputsStates later uses that count to build one
 * state query for every output, so Reinitialization should run first, or the default of one output
 * is used. Callers number ports from zero while the request URLs number them from one, so
 * SetOutput adds one and the state parser subtracts one.
 */
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

using Basic.Device.Alarm.DigitalOutputs;
using Basic.Exceptions;

public class AxisAlarmOutputsController : DigitalOutputsControllerBase {
    /// <summary>
    /// Количество выходов
    /// </summary>
    private int _nbrOfOutputs = 1;

    public AxisAlarmOutputsController(ConnectionParameters conParams) : base(conParams) {
        Capabilities.OutputsStatesRequestSupported = true;
    }

    /// <summary>
    /// Инициализирует внутренние поля
    /// </summary>
    public override void Reinitialization() {
        var getOutputsCountWebRequestParams = new RequestSettings(ConParams, "/axis-cgi/operator/param.cgi?action=list&group=Output");
        WebRequest getOutputsCountHttpWebRequest = WebRequestFactory.CreateGetRequest(getOutputsCountWebRequestParams);
        string outputsCountInfoString = CommandExecutor.DownloadString(getOutputsCountHttpWebRequest, null, null, null);

        if (outputsCountInfoString == null) {
            throw new DigitalOutputsControllerException("Ошибка выполнения запроса для получения количества тревожных выходов");
        }

        // Takes the first "NbrOfOutputs = digits" anywhere in the reply, with optional spaces
        // around '='; for "...NbrOfOutputs=4" the count group is "4".
        var outputsCountMatches = Regex.Match(outputsCountInfoString, @"NbrOfOutputs\s*=\s*(?<count>\d+)");
        var outputCountGroup = outputsCountMatches.Groups["count"];

        if (!outputCountGroup.Success) {
            throw new ParsingException($"Ошибка при парсинге строки: {outputsCountInfoString} в процессе получения количества тревожных выходов");
        }

        // A digit run too long for int makes int.Parse throw OverflowException rather than a
        // ParsingException.
        _nbrOfOutputs = int.Parse(outputCountGroup.Value);
    }

    /// <summary>
    /// Устанавливает новое состояние выхода
    /// </summary>
    /// <param name="port">Номер выхода</param>
    /// <param name="state">Новое состояние</param>
    public override void SetOutput(int port, int state) {
        // Port 0 with state 1 sends "action=1:/"; any other state sends "action=1:\" instead. The
        // response text is discarded.
        var setOutputStateRequestParams = new RequestSettings(ConParams, $"/axis-cgi/io/output.cgi?action={ConvertToAxisDeviceOutputNumber(port)}{GetOutputMaintenanceStateCharByStateIsOn(state)}");
        WebRequest setOutputStateHttpWebRequest = WebRequestFactory.CreateGetRequest(setOutputStateRequestParams);
        CommandExecutor.DownloadString(setOutputStateHttpWebRequest, null, null, null);
    }

    public override List<DigitalPort> GetOutputsStates() {
        var ports = new List<DigitalPort>();
        if (_nbrOfOutputs == 0) {
            return ports;
        }

        // For three outputs the query becomes "check=1,2,3"; the flag puts a comma before every
        // number except the first.
        var getOutputsStatesString = new System.Text.StringBuilder("/axis-cgi/io/output.cgi?check=");
        bool commaFlag = false;
        for (int i = 0; i < _nbrOfOutputs; i++) {
            if (commaFlag) {
                getOutputsStatesString.Append(',');
            }
            getOutputsStatesString.Append(i + 1);
            commaFlag = true;
        }

        var getOutputsWebRequestParameters = new RequestSettings(ConParams, getOutputsStatesString.ToString());
        WebRequest getInputsHttpWebRequest = WebRequestFactory.CreateGetRequest(getOutputsWebRequestParameters);
        var outputsStates = CommandExecutor.ReadResponseLines(getInputsHttpWebRequest, null, null, null);

        if (outputsStates == null) {
            throw new DigitalOutputsControllerException("Ошибка выполнения запроса для получения состояния тревожных выходов");
        }

        foreach (var s in outputsStates) {
            // Each response line must contain "output<n>=<v>", and a single line without it fails
            // the whole call. For example, "output2=1" becomes DigitalPort(1, 1).
            var match = Regex.Match(s, @"output(?<number>\d+)\s*=\s*(?<value>\d+)");
            if (!match.Success) {
                throw new ParsingException($"Ошибка при парсинге строки: {s} для определения состояния тревожных выходов");
            }

            var inputNumber = int.Parse(match.Groups["number"].Value) - 1;
            // "output0" would map to -1, so it is rejected.
            if (inputNumber < 0) {
                throw new ParsingException("Ошибка при парсинге номера выхода");
            }
            var inputValue = int.Parse(match.Groups["value"].Value);
            ports.Add(new DigitalPort(inputNumber, inputValue));
        }
        return ports;
    }

    private int ConvertToAxisDeviceOutputNumber(int outputNumber) => outputNumber + 1;

    private string GetOutputMaintenanceStateCharByStateIsOn(int state) => state == 1 ? ":/" : ":\\"; /*":\\" - если state = 0*/
}
