/*
 * One switch entry in a switch status reply; SwitchNumber is one-based and Active maps to state 1
 * or 0.
 */
using Newtonsoft.Json;

class SwitchState
{
    private int _switchNumber;
    private bool _active;

    [JsonProperty("switch")]
    public int SwitchNumber { get { return _switchNumber; } set { _switchNumber = value; } }

    [JsonProperty("active")]
    public bool Active { get { return _active; } set { _active = value; } }
}
