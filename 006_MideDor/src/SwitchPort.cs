/*
 * One port entry in a port status reply; ParsePortStates may flip State in place for a toggled
 * input.
 */
using Newtonsoft.Json;

class SwitchPort
{
    private string _portName;
    private int _state;

    [JsonProperty("port")]
    public string PortName { get { return _portName; } set { _portName = value; } }

    [JsonProperty("state")]
    public int State { get { return _state; } set { _state = value; } }
}
