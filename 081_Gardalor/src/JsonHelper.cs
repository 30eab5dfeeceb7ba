using Newtonsoft.Json;

/// <summary>
/// The JSON text of an object as the server's answers carry it, indented when asked; a request's JSON body
/// (WrapIntoJson) and an answer read back from its JSON text (TryWrapFromStringValuedJson: null when the text is no
/// JSON of the type).
/// </summary>
public static class JsonHelper
{
	public static string Serialize(object value, bool indented = false)
	{
		return JsonConvert.SerializeObject(value, indented ? Formatting.Indented : Formatting.None);
	}

	/// <summary>The JSON text of a value (a number, a flag, an array) as an event field carries it.</summary>
	public static string Format(object value)
	{
		return Serialize(value);
	}

	/// <summary>The object of the JSON text (the settings and answers of 047's and 066's clients).</summary>
	public static T Deserialize<T>(string json)
	{
		return JsonConvert.DeserializeObject<T>(json);
	}

	/// <summary>The JSON text of settings kept as text (066's synchronization settings).</summary>
	public static string SerializeToStringAlarus(object value)
	{
		return Serialize(value);
	}

	public static string WrapIntoJson(object value)
	{
		return Serialize(value);
	}

	public static T TryWrapFromStringValuedJson<T>(string json) where T : class
	{
		if (string.IsNullOrWhiteSpace(json))
			return null;
		try
		{
			return JsonConvert.DeserializeObject<T>(json);
		}
		catch (JsonException)
		{
			return null;
		}
	}
}
