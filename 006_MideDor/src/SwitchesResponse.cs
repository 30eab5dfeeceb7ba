/*
 * Holds the array that Json.NET fills from a "switches" JSON property.
 */
using Newtonsoft.Json;

internal class SwitchesResponse
{
	private SwitchState[] switches;
	
	[JsonProperty("switches")]
	public SwitchState[] Switches
	{
		get { return switches; }
		set { switches = value; }
	}

}
