/*
 * Deserializes a JSON reply that carries Code and Msg strings plus sixteen string arrays under the
 * keys ch0 to ch15, using Newtonsoft.Json attributes. GetChannel turns a channel index into the
 * matching array, so callers can pick a channel by number instead of naming a property. A key
 * missing from the JSON leaves its array null, and GetChannel passes that null back unchanged.
 */
using Newtonsoft.Json;

// ReSharper disable InconsistentNaming
internal class ChannelListResponse
{
    [JsonProperty("Code")] public string Code { get; set; }

    [JsonProperty("Msg")] public string Message { get; set; }

    /// <summary>
    /// There is one property per JSON key, and GetChannel maps index 0 to this one, index 1 to the
    /// next, and so on up to 15.
    /// </summary>
    [JsonProperty("ch0")] public string[] Channel0 { get; set; }

    [JsonProperty("ch1")] public string[] Channel1 { get; set; }

    [JsonProperty("ch2")] public string[] Channel2 { get; set; }

    [JsonProperty("ch3")] public string[] Channel3 { get; set; }

    [JsonProperty("ch4")] public string[] Channel4 { get; set; }

    [JsonProperty("ch5")] public string[] Channel5 { get; set; }

    [JsonProperty("ch6")] public string[] Channel6 { get; set; }

    [JsonProperty("ch7")] public string[] Channel7 { get; set; }

    [JsonProperty("ch8")] public string[] Channel8 { get; set; }

    [JsonProperty("ch9")] public string[] Channel9 { get; set; }

    [JsonProperty("ch10")] public string[] Channel10 { get; set; }

    [JsonProperty("ch11")] public string[] Channel11 { get; set; }

    [JsonProperty("ch12")] public string[] Channel12 { get; set; }

    [JsonProperty("ch13")] public string[] Channel13 { get; set; }

    [JsonProperty("ch14")] public string[] Channel14 { get; set; }

    [JsonProperty("ch15")] public string[] Channel15 { get; set; }

    /// <summary>
    /// Only 0 through 15 are accepted; for example, 3 returns Channel3, which holds whatever array
    /// came under ch3.
    /// </summary>
    public string[] GetChannel(int channel)
    {
        switch (channel)
        {
            case 0: return Channel0;
            case 1: return Channel1;
            case 2: return Channel2;
            case 3: return Channel3;
            case 4: return Channel4;
            case 5: return Channel5;
            case 6: return Channel6;
            case 7: return Channel7;
            case 8: return Channel8;
            case 9: return Channel9;
            case 10: return Channel10;
            case 11: return Channel11;
            case 12: return Channel12;
            case 13: return Channel13;
            case 14: return Channel14;
            case 15: return Channel15;
            // Any other index, such as -1 or 16, ends here; the message reports an invalid channel
            // number.
            default: throw new System.Exception("Задан неверный номер канала");
        }
    }
}
