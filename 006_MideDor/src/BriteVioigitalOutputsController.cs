/*
 * Reads and sets the digital output of a camera through HTTP GET requests to its vb.htm and
 * dio_get.htm pages. Each call builds a request from the connection parameters, downloads the
 * reply as text and throws DigitalOutputsControllerException when the reply is empty or cannot be
 * understood.
 */
using System;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.DigitalOutputs;
using System.Collections.Generic;
using Basic.Utils;
using System.Text.RegularExpressions;
using System.Net;


internal class BriteVioigitalOutputsController : DigitalOutputsControllerBase
{
   private const string GET_OR_SET_GIOOUTTYPE_REQUEST = "/vb.htm?setgioouttype={0}";

   public BriteVioigitalOutputsController(ConnectionParameters conParams)
      : base(conParams)
   {
   }

   public override void Reinitialization()
   {
      // Marks reading of output states as supported, so callers may use GetOutputsStates.
      Capabilities.OutputsStatesRequestSupported = true;
   }

   public override void SetOutput(int portIndex, int stateIndex)
   {
      // Only stateIndex goes into the URL, e.g. state 1 gives "/vb.htm?setgioouttype=1".
      string request = string.Format(GET_OR_SET_GIOOUTTYPE_REQUEST, stateIndex);
      RequestSettings uri = new RequestSettings(this.ConParams, request);
      WebRequest webRequest = WebRequestFactory.CreateGetRequest(uri);
      string result = CommandExecutor.DownloadString(webRequest, null, null, null);
      // Success means the reply contains "OK" in any letter case; an empty reply counts as a
      // failure.
      if (string.IsNullOrEmpty(result) || result.IndexOf("OK", StringComparison.InvariantCultureIgnoreCase) == -1)
      {
         throw new DigitalOutputsControllerException("Неудачная попытка изменения состояния цифрового выхода");
      }
   }

   public override List<DigitalPort> GetOutputsStates()
   {
      RequestSettings uri = new RequestSettings(this.ConParams, "/dio_get.htm?gioouttype");
      WebRequest webRequest = WebRequestFactory.CreateGetRequest(uri);
      string result = CommandExecutor.DownloadString(webRequest, null, null, null);
      if (string.IsNullOrEmpty(result))
      {
         throw new DigitalOutputsControllerException("Некорректный ответ камеры при попытке получения состояний цифровых выходов");
      }
      // The digits right after "gioouttype=" become the state of a single port with index 0, e.g.
      // "gioouttype=1" gives DigitalPort(0, 1).
      Match match = Regex.Match(result, @"(?<=gioouttype=)(\d+)");
      if (!match.Success)
      {
         throw new DigitalOutputsControllerException("Не удалось распарсить ответ камеры и получить состояния цифровых выходов ");
      }
      List<DigitalPort> statesList = new List<DigitalPort>() { new DigitalPort(0, int.Parse(match.Value)) };
      return statesList;
   }
}
