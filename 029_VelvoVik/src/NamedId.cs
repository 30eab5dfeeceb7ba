/*
 * Maps a JSON object's name and id fields onto two properties.
 */
using Newtonsoft.Json;

internal class NamedId
{
	[JsonProperty("name")]
	public string Name
	{ get; set; }
	[JsonProperty("id")]
	public int Id
	{ get; set; }
}
