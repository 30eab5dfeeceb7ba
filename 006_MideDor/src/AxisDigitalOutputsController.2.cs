/*
 * Controls an Axis device's digital outputs over HTTP CGI requests built from the connection
 * parameters. Reinitialization reads the output count from the device's Output parameter group and
 * stores it in iOutputCount, and GetOutputsStates then queries exactly that many outputs. Until
 * Reinitialization succeeds, the count stays at its default of 1. Callers use zero-based port
 * numbers, and this class converts them to the device's one-based output numbers in both
 * directions.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

using Gardalor.IpDevices;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.DigitalOutputs;
using Basic.Exceptions;

/// <summary>
/// Объект для получения состояния тревожных выходов видеоустройства
/// </summary>
public class AxisDigitalOutputsController : DigitalOutputsControllerBase
{
    /// <summary>
    /// Кол-во выходов устройства
    /// </summary>
    private int iOutputCount = 1;

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="conParams">Параметры подключения к серверу</param>
    public AxisDigitalOutputsController(ConnectionParameters conParams)
        : base(conParams)
    {
        Capabilities.OutputsStatesRequestSupported = true;
    }

    /// <summary>
    /// Загружает кол-во выходов устройства
    /// </summary>
    public override void Reinitialization()
    {
        RequestSettings request =
            new RequestSettings(ConParams, "/axis-cgi/operator/param.cgi?action=list&group=Output");

        WebRequest httpRequest = WebRequestFactory.CreateGetRequest(request);

        string decodedResult = CommandExecutor.DownloadString(httpRequest, null, null, null);
        if (decodedResult == null)
            throw new DigitalOutputsControllerException("Ошибка выполнения запроса для получения количества тревожных выходов");

        // Only the first "NbrOfOutputs=<digits>" match counts, and spaces are allowed around the
        // equals sign; if there is no match, the group is unsuccessful and a ParsingException
        // reports the whole response.
        System.Text.RegularExpressions.Group groupCount = Regex.Match(decodedResult, @"NbrOfOutputs\s*=\s*(?<count>\d+)").Groups["count"];
        if (!groupCount.Success)
            throw new ParsingException(string.Format("Ошибка при парсинге строки: {0} в процессе получения количества тревожных выходов", decodedResult));

        // This count becomes the upper bound of the query loop in GetOutputsStates. A value of 0
        // makes that method return an empty list without any request.
        iOutputCount = int.Parse(groupCount.Value);
    }

    /// <summary>
    /// Задает состояние тревожного выхода
    /// </summary>
    /// <param name="portNumber">Номер порта</param>
    /// <param name="value">Значение порта</param>
    public override void SetOutput(int portNumber, int value)
    {
        // Port 0 with value 1 gives "/axis-cgi/io/output.cgi?action=1:/", and port 2 with value 0
        // gives "action=3:\".
        RequestSettings request = 
            new RequestSettings(ConParams, 
                               string.Format("/axis-cgi/io/output.cgi?action={0}{1}", GetOutputNumber(portNumber),
                                                                                                                               GetOutputSlash(value)));

        WebRequest httpRequest = WebRequestFactory.CreateGetRequest(request);

        // The response text is not examined; no result is reported back to the caller.
        CommandExecutor.DownloadString(httpRequest, null, null, null);
    }

    /// <summary>
    /// Возвращает состояние тревожных выходом
    /// </summary>
    /// <returns>Состояние тревожных выходов</returns>
    public override List<DigitalPort> GetOutputsStates()
    {
        List<DigitalPort> lstPort = new List<DigitalPort>();

        if (iOutputCount == 0)
            //порты отсутствую
            return lstPort;

        StringBuilder request = new StringBuilder();
        request.Append("/axis-cgi/io/output.cgi?check=");

        bool addComma = false;
        // The leading comma is skipped for the first entry, so a count of 3 builds "check=1,2,3".
        for (int portIndex = 0; portIndex < iOutputCount; portIndex++)
        {
            if (addComma)
                request.Append(',');
            request.Append((portIndex + 1));

            addComma = true;
        }

        RequestSettings axisReq = 
            new RequestSettings(ConParams, request.ToString());

        WebRequest httpRequest = WebRequestFactory.CreateGetRequest(axisReq);

        // Each response line is expected to describe one output and is parsed on its own below.
        List<string> lstParams = CommandExecutor.ReadResponseLines(httpRequest, null, null, null);

        if (lstParams == null)
            throw new DigitalOutputsControllerException("Ошибка выполнения запроса для получения состояния тревожных выходов");

        foreach (string param in lstParams)
        {
            // A line such as "output2=1" yields number 2 and value 1. A line that does not match,
            // including an empty one, aborts the whole call with a ParsingException.
            Match m = Regex.Match(param, @"output(?<number>\d+)\s*=\s*(?<value>\d+)");
            if (!m.Success)
                throw new ParsingException(string.Format("Ошибка при парсинге строки: {0} для определения состояния тревожных выходов", param));

            // The device number is converted back to the zero-based numbering used by SetOutput,
            // so "output1" becomes port 0 and "output0" is rejected.
            int number = int.Parse(m.Groups["number"].Value) - 1;
            if (number < 0)
                throw new ParsingException("Ошибка при парсинге номера выхода");
            int value = int.Parse(m.Groups["value"].Value);

            lstPort.Add(new DigitalPort(number, value)); 
        }
        
        return lstPort;
    }

    /// <summary>
    /// Возвращает номер выхода
    /// </summary>
    /// <param name="portNumber">Порядковый номер тревожного выхода</param>
    /// <returns>Номер выхода</returns>
    private int GetOutputNumber(int portNumber)
    {
        return portNumber + 1;
    }

    /// <summary>
    /// Возвращает микросегмент, определяющий состояние
    /// </summary>
    /// <param name="value">Состояние, 0 - если активный выход закрыт, в противном случае 1</param>
    /// <returns>Микросегмент, определяющий состояние</returns>
    private string GetOutputSlash(int value)
    {
        // Only exactly 1 selects ":/"; every other value, including 0 and negative numbers, falls
        // through to ":\".
        if (value == 1) //выход открыт
            return ":/";
        //выход закрыт
        return ":\\";
    }
}
