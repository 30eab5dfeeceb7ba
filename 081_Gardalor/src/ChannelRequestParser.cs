/*
 * Resolves which channel a request means from its URL query and parses date parameters in two
 * fixed formats, reporting bad input as ParameterParseException. The result is left in ChannelId,
 * which callers read after ParseChannel returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gardalor.Config;
using Gardalor.ClientServer.RawProcessors;

public class ChannelRequestParser {

    /// <summary>
    /// Stays Guid.Empty when "channelnum" points past the configured list or "channel" names no
    /// configured channel, because those cases throw nothing.
    /// </summary>
    public Guid ChannelId = Guid.Empty;

    /// <summary>
    /// Only one key is used, in this precedence: "channelid", then "channelnum", then "channel". A
    /// query with none of them throws.
    /// </summary>
    public void ParseChannel(Dictionary<String, String> urlQuery) {
        var query = urlQuery;
        if (query.ContainsKey("channelid")) {    //задана строка с идентификатором
            try {
                ChannelId = Guid.Parse(query["channelid"]);
            } catch (Exception exp) {
                throw new ParameterParseException("Parsing \"channelid\" parameter is failed", exp);
            }
        } else if (query.ContainsKey("channelnum")) {    //задан порядковый номер камеры
            try {
                var channelNum = Int32.Parse(query["channelnum"]);
                // The index is zero-based into SecChannels, so channelnum=0 picks the first
                // channel. With three channels, 5 or -1 yields null and leaves ChannelId
                // unchanged.
                var chrecs = ServerContext.Config.ChannelsConfig.SecChannels.ElementAtOrDefault(channelNum);
                if (chrecs != null) {
                    ChannelId = chrecs.Id;
                }
            } catch (Exception exp) {
                throw new ParameterParseException("Parsing \"channelnum\" parameter is failed", exp);
            }
        } else if (query.ContainsKey("channel")) {    //задано имя камеры
            var chname = query["channel"];
            foreach (var chrec in ServerContext.Config.ChannelsConfig.SecChannels) {
                // The match is ordinal and case-sensitive, and the first channel with that name
                // wins.
                if (string.CompareOrdinal(chrec.Name, chname) == 0) {
                    ChannelId = chrec.Id;
                    break;
                }
            }
        } else {
            throw new ParameterParseException("Channel order number or id should be determined in URL query");
        }
    }

    /// <summary>
    /// The value is read as UTC. The millisecond form "dd.MM.yyyy H:mm:ss.fff" is tried first, then
    /// the same form without ".fff", and the parameter throws only if both fail.
    /// </summary>
    protected void ParseDateParameter(Dictionary<string, string> query, String name, out DateTime value) {
        // The out parameter must be assigned before the throw below can leave the method.
        value = DateTime.MinValue;

        if (!query.ContainsKey(name)) {
            throw new ParameterParseException("Parameter \"" + name + "\" should be determined in URL query");
        }
        if (DateTime.TryParseExact(query[name],
            "dd.MM.yyyy H:mm:ss.fff",
            CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out value) == false
            && DateTime.TryParseExact(query[name],
            "dd.MM.yyyy H:mm:ss",
            CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out value) == false) {
            throw new ParameterParseException("Parsing \"" + name + "\" parameter has failed");
        }
    }

}
