/*
 * Turns URL query values into the channel id and dates that request handlers need.
 * ParseChannelQuery tries channelid, then channelnum, then channel, and uses only the first key
 * present. Bad values raise ParameterParseException, which ResolveChannel turns into an error
 * reply. When a number or name matches no channel, ChannelId keeps its previous value, which is
 * Guid.Empty at first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.ClientServer.RawProcessors;


public class ChannelParameterParser
{
  private readonly IChannelsConfigReader _channelsConfigReader;
  public Guid ChannelId = Guid.Empty;

  public ChannelParameterParser(IChannelsConfigReader channelsConfigReader)
  {
    _channelsConfigReader = channelsConfigReader;
  }

  public void ParseChannelQuery(Dictionary<string, string> f)
  {
    if (f.ContainsKey("channelid"))
    {
      try
      {
        ChannelId = Guid.Parse(f["channelid"]);
      }
      catch (Exception ex)
      {
        throw new ParameterParseException("Parsing \"channelid\" parameter is failed", ex);
      }
      return;
    }

    if (f.ContainsKey("channelnum"))
    {
      try
      {
        // channelnum is a zero-based position in SecChannels, so 2 picks the third channel; out of
        // range, it gives null and leaves ChannelId unchanged.
        int n = int.Parse(f["channelnum"]);
        var s = _channelsConfigReader.SecChannels.ElementAtOrDefault(n);
        if (s != null)
          ChannelId = s.Id;
      }
      catch (Exception ex)
      {
        throw new ParameterParseException("Parsing \"channelnum\" parameter is failed", ex);
      }
      return;
    }

    // A name must match exactly, case included; when nothing matches, the method returns without
    // an error.
    if (f.ContainsKey("channel"))
    {
      string t = f["channel"];

      foreach (var ch in _channelsConfigReader.SecChannels)
      {
        if (string.CompareOrdinal(ch.Name, t) == 0)
        {
          ChannelId = ch.Id;
          return;
        }
      }
    }
    else
      throw new ParameterParseException("Channel order number or id should be determined in URL query");
  }


  protected void ParseDateParameter(Dictionary<string, string> f, string t, out DateTime x)
  {
    x = DateTime.MinValue;

    if (!f.ContainsKey(t))
      throw new ParameterParseException("Parameter \"" + t + "\" should be determined in URL query");

    // Values are read as UTC and returned with UTC kind.
    const DateTimeStyles style = DateTimeStyles.AdjustToUniversal |
                                 DateTimeStyles.AssumeUniversal;
    // The form with milliseconds is tried first and the form without them second; both need
    // day.month.year and a 24-hour hour.
    if (!DateTime.TryParseExact(f[t], "dd.MM.yyyy H:mm:ss.fff", CultureInfo.InvariantCulture, style, out x) &&
        !DateTime.TryParseExact(f[t], "dd.MM.yyyy H:mm:ss", CultureInfo.InvariantCulture, style, out x))
      throw new ParameterParseException("Parsing \"" + t + "\" parameter has failed");
  }
}
