/*
 * Turns query-string parameters into typed values and raises ParameterParseException for bad or
 * missing values. ResolveChannelId fills ChannelIdParam from one of three channel keys, looking
 * numbers and names up in the configured SecChannels list. ParseDateParameter, for subclasses,
 * reads a UTC date.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Gardalor.ClientServer.RawProcessors;
using Gardalor.Config;

/// <summary>
/// класс для разбора параметров
/// </summary>
public class ParametrsParser
{
  private readonly IChannelsConfigReader _channelsConfigReader;

  /// <summary>
  /// разобранный идентификатор объекта
  /// </summary>
  public Guid ChannelIdParam = Guid.Empty;

  /// <summary>
  /// конструктор
  /// </summary>
  /// <param name="channelsConfigReader"></param>
  public ParametrsParser(IChannelsConfigReader channelsConfigReader)
  {
    this._channelsConfigReader = channelsConfigReader;
  }
  
  /// <summary>
  /// разбирает идентификатор объекта из строки запроса
  /// </summary>
  /// <param name="reqParems">строка запроса</param>
  public void ResolveChannelId(Dictionary<string, string> reqParems)
  {
    if (reqParems.ContainsKey("channelid"))
    {
      try
      {
        this.ChannelIdParam = Guid.Parse(reqParems["channelid"]);
      }
      catch (Exception ex)
      {
        throw new ParameterParseException("Parsing \"channelid\" parameter is failed", ex);
      }
    }
    else if (reqParems.ContainsKey("channelnum"))
    {
      try
      {
        var chNum = int.Parse(reqParems["channelnum"]);
        // channelnum is a zero-based index into SecChannels, so channelnum=2 selects the third
        // channel.
        var ch = this._channelsConfigReader.SecChannels.ElementAtOrDefault(chNum);
        if (ch != null)
        {
          this.ChannelIdParam = ch.Id;
        }
      }
      catch (Exception ex)
      {
        throw new ParameterParseException("Parsing \"channelnum\" parameter is failed", ex);
      }
    }
    else if (reqParems.ContainsKey("channel"))
    {
      var chName = reqParems["channel"];

      foreach (var secChannel in this._channelsConfigReader.SecChannels)
      {
        // Names are compared ordinally and case-sensitively, and the first matching channel wins.
        if (string.CompareOrdinal(secChannel.Name, chName) == 0)
        {
          this.ChannelIdParam = secChannel.Id;
          return;
        }
      }
    }
    else
    {
      throw new ParameterParseException("Channel order number or id should be determined in URL query");
    }
  }

  /// <summary>
  /// разбор отметки времени
  /// </summary>
  /// <param name="reqParems">строка запроса</param>
  /// <param name="parName">имя отметки времени</param>
  /// <param name="dateTimeParam">выходной параметр - отметка времени</param>
  protected void ParseDateParameter(Dictionary<string, string> reqParems, string parName, out DateTime dateTimeParam)
  {
    dateTimeParam = DateTime.MinValue;
    // The format with milliseconds is tried first, then the one without; both read the value as
    // UTC and return it as UTC. Any other shape, such as a value missing the seconds field, fails.
    if (!reqParems.ContainsKey(parName))
    {
      throw new ParameterParseException(@"Parameter """ + parName + @""" should be determined in URL query");
    }
    else if (!DateTime.TryParseExact(reqParems[parName], "dd.MM.yyyy H:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out dateTimeParam) &&
             !DateTime.TryParseExact(reqParems[parName], "dd.MM.yyyy H:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out dateTimeParam))
    {
      throw new ParameterParseException(@"Parsing """ + parName + @""" parameter has failed");
    }
  }
}
