using Newtonsoft.Json;

/// <summary>
/// The JSON text of an object as the server's answers carry it, indented when asked.
/// </summary>
public static class JsonHelper
{
	public static string Serialize(object value, bool indented = false)
	{
		return JsonConvert.SerializeObject(value, indented ? Formatting.Indented : Formatting.None);
	}
}
