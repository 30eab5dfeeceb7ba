/*
 * Connects an RTSP motion stream whose port is read from the device's /ini.htm page. OpenStream
 * takes the host from the configured address and always selects the secondary path /1. It then
 * replaces the port with the value that page gives for rtspport, falling back to 554 when the
 * lookup fails, before the base class connects.
 */
using System;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Utils.TimeSpans;
using Basic.Utils.Network;
using Newtonsoft.Json.Linq;
using Basic.Utils.String.Extensions;

namespace CameraStreaming
{
  #region MJPEG

  public class IniPortRtspSubStream : StreamHelpers.RtspMotionStreamBase
  {
    public IniPortRtspSubStream(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters)
    {
      Diagnostics2.SetEnabled(false);
    }

    protected override bool OpenStream(CancellationToken token)
    {
      Host = StreamHelpers.NetworkAddressHelper.GetAddressPart(DeviceSettings.Address, AddressPart.Address, DeviceSettings.Address);
      // Port defaults to 80 when the address has no port part, and ReadRtspPort overwrites it two
      // lines later.
      Port = Int32.Parse(StreamHelpers.NetworkAddressHelper.GetAddressPart(DeviceSettings.Address, AddressPart.Port, "80"));
      RtspPath = GetSecondarySuffix();

      Port = ReadRtspPort();

      return base.OpenStream(token);
    }

    private int ReadRtspPort()
    {
      //Запрос HTTP порта RTSP потока.
      try
      {
        var requestUrl =
          $"http://{DeviceSettings.Address}/ini.htm";

        var answerLines = StreamHelpers.HttpHelper2.GetLines(Credentials, requestUrl);

        StreamHelpers.Logger.Info($"Defining the data port.{Environment.NewLine}Request: {requestUrl}{Environment.NewLine}Answer: {String.Join("\n", answerLines)}");
        
        var portText = String.Empty;
        // Only the first line containing rtspport= is parsed, with '=' and '<' passed as the
        // delimiters around its value.
        for (var lineIndex = 0; lineIndex < answerLines.Length; lineIndex++)
        {
          if (answerLines[lineIndex].Contains("rtspport="))
          {
            portText = TextParser.ExtractBetweenChars(answerLines[lineIndex], "rtspport", new[] { '=' }, new[] { '<' });
            break;
          }
        }

        // If no line matched, the value is not a number, or the HTTP request itself failed, the
        // exception lands in the catch below, which logs it, and 554 is returned.
        return Int32.Parse(portText);
      }
      catch (Exception exception)
      {
        StreamHelpers.Logger.Error(exception, $"The data port definition failed. \r\n{exception.Message}");
      }

      return 554;
    }

    protected override string GetPrimarySuffix()
    {
      return "/0";
    }

    protected override string GetSecondarySuffix()
    {
      return "/1";
    }

    #endregion MJPEG

    #region H264

    public static void HandleStart(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters)
    {
    }

    #endregion H264
  }
}
