/*
 * Extracts an RTSP port from the readfile page text by stream type. Any failure falls back to a
 * fixed default port rather than throwing.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using System.Xml.Schema;
using System.Xml.Serialization;
using Gardalor.IpDevices;
using Gardalor.Utilities;
using Basic;

public class RtspUrlParser
{
  public const string ReadFileQueryPath = "/cgi-bin/readfile.cgi?query=RTSP";
  private const int MainRtspPort = 554;
  private const int AuxiliaryRtspPort = 555;
  private const int MainStreamIndex = 1;
  private const int AuxiliaryStreamIndex = 2;

  public static int ParseRtspPort(string response, StreamTypes streamType)
  {
    // Example: for StreamTypes.Extra the default is 555 and the pattern targets RP2. Given the
    // text var RP2 = "8554"; the lookbehind match yields "8554", which is converted with 555
    // passed as the fallback. Every exit path, including caught exceptions, returns defaultPort or
    // the parsed value.
    int defaultPort = streamType == StreamTypes.Main ? MainRtspPort : AuxiliaryRtspPort;
    if (string.IsNullOrEmpty(response))
    {
      Logger.WriteDebug("{CBD215CB-C8F1-4333-BC6A-292B192282ED}");
      return defaultPort;
    }
    int streamIndex = streamType == StreamTypes.Main ? MainStreamIndex : AuxiliaryStreamIndex;
    try
    {
      string pattern = string.Format("(?<=var\\s+RP{0}\\s*=\\s*\")\\d+", (object) streamIndex);
      string input = Regex.Match(response, pattern).Value;
      if (string.IsNullOrEmpty(input))
      {
        Logger.WriteDebug("{D380115D-8C6F-4DC9-9A0C-E278A76D24A5}");
        return defaultPort;
      }
      return Basic.ConvertHelper.StringToInt(input, defaultPort);
    }
    catch (ThreadAbortException)
    {
      return defaultPort;
    }
    catch (ThreadInterruptedException)
    {
      return defaultPort;
    }
    catch (Exception ex)
    {
      Logger.WriteExceptionInfo(ex, "{8683B7F3-B881-4935-A07F-514314A4CFE2}");
      return defaultPort;
    }
  }
}
