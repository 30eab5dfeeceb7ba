using System;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.DigitalOutputs;
using System.Collections.Generic;
using Basic.Utils;
using Basic.Perceptions.RealTime;
using System.Text.RegularExpressions;
using System.Net;


/// <summary>
/// Controls the single digital output through the camera CGI.
/// </summary>
internal class BriteVioigitalOutputsController : DigitalOutputsBase
{
   private const string GET_OR_SET_GIOOUTTYPE_REQUEST = "/vb.htm?setgioouttype={0}";

   public BriteVioigitalOutputsController(ConnectionParameters conParams)
      : base(conParams)
   {
   }

   public override void EnableOutputStateRequests()
   {
      // Only sets the capability flag; no request goes to the camera.
      DeviceCapabilities2.OutputsStatesRequestSupported = true;
   }

   public override void SetOutputState(int portIndex, int stateIndex)
   {
      // portIndex is not used; the state index is sent as the output type of the only output.
      string request = string.Format(GET_OR_SET_GIOOUTTYPE_REQUEST, stateIndex);
      CgiRequest2 uri = new CgiRequest2(this.ConParams, request);
      WebRequest webRequest = WebRequestFactory.CreateWebRequest(uri);
      string result = HttpResponseReader.SendRequest(webRequest, null, null, null);
      // Success means the reply contains "OK" in any case; anything else throws.
      if (string.IsNullOrEmpty(result) || result.IndexOf("OK", StringComparison.InvariantCultureIgnoreCase) == -1)
      {
         throw new DigitalOutputsControllerException("Неудачная попытка изменения состояния цифрового выхода");
      }
   }

   public override List<DigitalPort> GetOutputsStates()
   {
      CgiRequest2 uri = new CgiRequest2(this.ConParams, "/dio_get.htm?gioouttype");
      WebRequest webRequest = WebRequestFactory.CreateWebRequest(uri);
      string result = HttpResponseReader.SendRequest(webRequest, null, null, null);
      if (string.IsNullOrEmpty(result))
      {
         throw new DigitalOutputsControllerException("Некорректный ответ камеры при попытке получения состояний цифровых выходов");
      }
      Match match = Regex.Match(result, @"(?<=gioouttype=)(\d+)");
      if (!match.Success)
      {
         throw new DigitalOutputsControllerException("Не удалось распарсить ответ камеры и получить состояния цифровых выходов ");
      }
      // The reply always gives one output, reported as port 0.
      List<DigitalPort> statesList = new List<DigitalPort>() { new DigitalPort(0, int.Parse(match.Value)) };
      return statesList;
   }
}
