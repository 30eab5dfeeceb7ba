/*
 * Result object of a port status reply, listing each port's name and numeric state.
 */
using Newtonsoft.Json;

class PortsResponse
{
    private SwitchPort[] _ports;

    [JsonProperty("ports")]
    public SwitchPort[] Ports { get { return _ports; } set { _ports = value; } }
}
