/*
 * Maps a JSON reply with Code, Msg and Key fields onto three string properties through
 * Newtonsoft.Json.
 */
using Newtonsoft.Json;

// ReSharper disable InconsistentNaming

internal class AuthKeyResponse
{
    [JsonProperty("Code")] public string Code { get; set; }

    [JsonProperty("Msg")] public string Message { get; set; }

    [JsonProperty("Key")] public string Key { get; set; }
}
