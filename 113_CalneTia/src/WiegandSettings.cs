/*
 * Wiegand interface settings of a device. Only the format and the card serial number id are nested
 * objects. Every other field, including pulse width and interval, is kept as the raw JSON string,
 * so callers convert the numbers and flags themselves.
 */
using Newtonsoft.Json;

class WiegandSettings
{
    [JsonProperty("wiegand_in_out")]
    public string WiegandInOut { get; set; }

    [JsonProperty("out_pulse_width")]
    public string OutPulseWidth { get; set; }

    [JsonProperty("out_pulse_interval")]
    public string OutPulseInterval { get; set; }

    [JsonProperty("enable_bypass_mode")]
    public string EnableBypassMode { get; set; }

    [JsonProperty("format_id")]
    public IdOnly FormatId { get; set; }

    [JsonProperty("enable_fail_code")]
    public string EnableFailCode { get; set; }

    [JsonProperty("fail_code")]
    public string FailCode { get; set; }

    [JsonProperty("wiegand_output_info")]
    public string WiegandOutputInfo { get; set; }

    [JsonProperty("wiegand_csn_id")]
    public WiegandIdHolder WiegandCsnId { get; set; }
}
