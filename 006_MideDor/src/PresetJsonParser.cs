/*
 * Reads preset replies from the camera's JSON API: a status check on Response.StatusString, and
 * preset lists under Response.Data in two layouts that differ only in their array and count field
 * names.
 */
using Newtonsoft.Json.Linq;

public static class PresetJsonParser
{
	public static bool IsSucceeded(string json)
	{
		JObject root = JObject.Parse(json);

		string statusString = 
            root.SelectToken("Response").Value<string>("StatusString");

		// Exact, case-sensitive match.
		return statusString == "Succeed";
	}

	public static PtzPreset[] ParsePresetList(string json)
	{
		PtzPreset[] presets = 
            ParsePresets(json, "Presets", "PresetNum");

		return presets;
	}

	public static PtzPreset[] ParsePresetInfos(string json)
	{
		PtzPreset[] presets = 
            ParsePresets(json, "PresetInfos", "Total");

		return presets;
	}

	private static PtzPreset[] ParsePresets(string json, string arrayName, string countName)
	{
		JObject root = JObject.Parse(json);

		JToken data = root.SelectToken("Response.Data");

		int count = data.Value<int>(countName);

		JArray presets = (JArray)data.SelectToken(arrayName);

		// The array length comes from the count field, not from the JSON array, so entries past
		// the count are left out.
		PtzPreset[] jsonPresets = new PtzPreset[count];

		for (int i = 0; i < jsonPresets.Length; i++)
		{
			int id = presets[i].Value<int>("ID");
			string name = presets[i].Value<string>("Name");

			jsonPresets[i] = new PtzPreset(id, name);
		}

		return jsonPresets;
	}
}
