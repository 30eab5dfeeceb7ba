/*
 * Defines the JSON shape of channel and relay device settings: a supervised input, an event filter
 * and VoIP options, which in turn hold server credentials, DTMF settings and a phonebook list. The
 * types only nest and carry no logic; RelayBinding pairs one RelayDevice with a relay index, and
 * every scalar value, numeric ones included, is held as a string.
 */
using Newtonsoft.Json;
using System.Net.NetworkInformation;

#region request
internal class SupervisedInputConfig
{
    [JsonProperty(PropertyName = "supervised_inputs")]
    public string SupervisedInputs { get; set; }

}

internal class ServerCredentials
{
    [JsonProperty(PropertyName = "address")]
    public string Address { get; set; } = null;

    [JsonProperty(PropertyName = "user_id")]
    public string UserId { get; set; } = null;

    [JsonProperty(PropertyName = "password")]
    public string Password { get; set; } = null;

    /// <summary>
    /// Port is held as text rather than a number, so any range check falls to whoever reads it.
    /// </summary>
    [JsonProperty(PropertyName = "port")]
    public string Port { get; set; } = null;

}

internal class DtmfConfig
{
    [JsonProperty(PropertyName = "mode")]
    public string Mode { get; set; }

    [JsonProperty(PropertyName = "exit_button")]
    public string ExitButton { get; set; } = null;


}

internal class VoipConfig
{
    [JsonProperty(PropertyName = "server")]
    public ServerCredentials Server { get; set; }

    [JsonProperty(PropertyName = "dtmf")]
    public DtmfConfig Dtmf { get; set; }

    [JsonProperty(PropertyName = "phonebook_list")]
    public string PhonebookList { get; set; } = null;
}

internal class Channel
{
        //id
        [JsonProperty(PropertyName = "id")]
    public string Id { get; set; } = null;

    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; } = null;

    [JsonProperty(PropertyName = "input")]
    public SupervisedInputConfig Input { get; set; }

    [JsonProperty(PropertyName = "event_filter")]
    public EventFilter EventFilter { get; set; }

        [JsonProperty(PropertyName = "voip")]
    public VoipConfig Voip { get; set; }
}
internal class BiostarNamedItem
{
    [JsonProperty(PropertyName = "id")]
    public string Id { get; set; } = null;

    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; } = null;
}
/// <summary>
/// Carries the same five keys as Channel, so one JSON object fits either type.
/// </summary>
internal class RelayDevice
{
    [JsonProperty(PropertyName = "id")]
    public string Id { get; set; } = null;

    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; } = null;

    [JsonProperty(PropertyName = "input")]
    public SupervisedInputConfig Input { get; set; }

    [JsonProperty(PropertyName = "event_filter")]
    public EventFilter EventFilter { get; set; }

    [JsonProperty(PropertyName = "voip")]
    public VoipConfig Voip { get; set; }
}
internal class RelayBinding
{
    /// <summary>
    /// Despite the device_id key name, this binds a whole RelayDevice object, not a bare
    /// identifier.
    /// </summary>
    [JsonProperty(PropertyName = "device_id")]
    public RelayDevice Device { get; set; }
    /// <summary>
    /// The relay index is held as text, like the port and the supervised inputs.
    /// </summary>
    [JsonProperty(PropertyName = "relay_index")]
    public string RelayIndex { get; set; }
}
#endregion
