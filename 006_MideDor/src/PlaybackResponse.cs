/// <summary>
/// Holds the Code, Msg, Motion and Alarm fields of a JSON object, mapped by name through
/// Newtonsoft.Json attributes.
/// </summary>
internal class PlaybackResponse
{
	[Newtonsoft.Json.JsonProperty("Code")]
	public string Code { get; set; }
	[Newtonsoft.Json.JsonProperty("Msg")]
	public string Message { get; set; }
	[Newtonsoft.Json.JsonProperty("Motion")]
	public int Motion { get; set; }
	[Newtonsoft.Json.JsonProperty("Alarm")]
	public string Alarm { get; set; }
}
