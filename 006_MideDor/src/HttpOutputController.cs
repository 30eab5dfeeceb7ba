using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using MideDor.DevCon.GeoVision.Models.GV_IOBox.IO;
using Gardalor;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Работа с состояниями выходов
/// </summary>
internal class HttpOutputController : IoDeviceBase
{
    /// <summary>
    /// Captures the comma-separated list inside "va_out = [ ... ]" on the status page.
    /// </summary>
    const string _outputRegex = @"(?<=va_out = \[)(.*?)(?=\])";
    private const string ConfigStatusCgi = "/ConfigStatus";
    private readonly object _locker = new object();

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="conParams"></param>
    public HttpOutputController(ConnectionParameters conParams) : base(conParams)
    {
        Capabilities.OutputsStatesRequestSupported = true;
    } 

    /// <summary>
    /// Установка состояния конкретного тревожного выхода
    /// </summary>
    /// <param name="output">Порядковый номер требуемого тревожного выхода</param>
    /// <param name="state">Требуемое состояние тревожного выхода</param>
    public override void SetOutput(int output, int state)
    {
        // The lock keeps the read-modify-write of all outputs from interleaving with another
        // SetOutput call, which could otherwise undo its change.
        lock (_locker)
        {
            // Every output is posted with its current value and only the target one is changed, so
            // one request does not reset the others.
            var allParamsString = ConstructAllParamsString(output, state);

            SetOutputs(allParamsString);
            WaitOutputsChanged(output, state);
        }

    }

    #region private functions



    private void SetOutputs(string allParamsString)
    {
        var url = "https://" + ConParams.Address + ConfigStatusCgi;

        var request = new RequestSettings(url, ConParams.IsIpv6Enabled);
        request.SetCredentials(new NetworkCredential(ConParams.Login, ConParams.Password));
        request.SetNarrow(ConParams.IsNarrow);

        var getRequest = request;

        var requestData = new RequestBody(allParamsString);

        HttpRequestExecutor.ExecutePost(CommandExecutor, getRequest, requestData);
    }

    /// <summary>
    /// Максимальное время ожидания установки состояния всех выходов 
    /// </summary>
    private const double _allOutputsSetTimeMS = 5000;

    /// <summary>
    /// Ожидает изменения состояния выходов камеры
    /// </summary>
    /// <param name="output">Номер выхода</param>
    /// <param name="state">Значение выхода</param>
    private void WaitOutputsChanged(int output, int state)
    {
        int? startTime = Environment.TickCount;

        //Код останавливается здесь и ждет изменения состояний всех выходов на камере
        while (true)
        {
            // Returns true once 5000 ms have passed since startTime. The state is still checked
            // once more after that before giving up.
            var waitToFail = TimeoutHelper.TryExpire(ref startTime, _allOutputsSetTimeMS, false);
            bool res = IsOutputeStateChanged(output, state);

            // The loop polls the device with no delay between requests until the state matches or
            // the time runs out.
            if (res) break;

            if (!waitToFail) continue;

            ErrorLogger.LogMessage("Не дождались обновления тревожного выхода");
            break;
        }
    }

    internal static List<DigitalPort> ParseOutputStates(string html)
    {
        var match = Regex.Match(html, _outputRegex);

        if (!match.Success)
        {
            return null;
        }

        var output = match.Value;
        var outs = output.Split(',');
        var list = new List<DigitalPort>();

        var index = 0;
        foreach (var stat in outs)
        {
            int state;
            // Entries that are not numbers are skipped but still take an index. For example,
            // "1,x,0" gives ports 0 and 2.
            var success = int.TryParse(stat, out state);
            if (success)
            {
                var port = new DigitalPort(index, state);
                list.Add(port);
            }

            index++;
        }

        return list;
    }

    private string ConstructAllParamsString(int output, int state)
    {
        // Throws NullReferenceException if the page cannot be read or has no va_out list, because
        // null is returned in those cases.
        var digitalPorts = GetOutputsStates();

        var @params = new System.Text.StringBuilder();

        foreach (var p in digitalPorts)
        {
            var port = p;
            if (output == port.Index)
            {
                port = new DigitalPort(output, state);
            }

            // For example, ports 0=1 and 1=0 with output 1 set to 1 give
            // "OutSet0=1&OutSet1=1&Submit=Submit".
            @params.Append(string.Format("OutSet{0}={1}&", port.Index, port.Value));
        }

        @params.Append("Submit=Submit");
        return @params.ToString();
    }



    private bool IsOutputeStateChanged(int output, int state)
    {
        var states = GetOutputsStates();

        // The port is looked up by its number, since entries skipped during parsing shift positions.
        var checkState = states != null && states.Exists(p => p.Index == output && p.Value == state);

        return checkState;
    }

    #endregion

    /// <summary>
    /// Получение состояний всех выходов
    /// </summary>
    /// <returns>Список состояний всех выходов от 0-го до последнего включительно</returns>
    public override List<DigitalPort> GetOutputsStates()
    {
        var html = GVIOBox_Substream.HttpsGetRequest(CommandExecutor, ConParams);
        if (string.IsNullOrEmpty(html))
        {
            return null;
        }

        var states = ParseOutputStates(html);

        return states;
    }
}
