/*
 * Wraps a single string read from the JSON "value" key; null if absent.
 */
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using Newtonsoft.Json;

internal class LabelValue
{
	private string value;

	[JsonProperty("value")]
	public string Value
	{
		get
		{
			return this.value;
		}
		set
		{
			this.value = value;
		}
	}
}
