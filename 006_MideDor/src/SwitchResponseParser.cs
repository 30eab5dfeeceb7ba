/*
 * Turns device status JSON into lists of zero-based DigitalPort values: switches from their number
 * and active flag, inputs from the digits that end each input port name. Both go through
 * ParseResult, which throws the outputs controller exception when the envelope reports failure
 * rather than returning an empty list.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

static class SwitchResponseParser
{
    public static List<DigitalPort> ParseSwitchStates(string statusJson)
    {
        var statusData = ParseResult<SwitchesResponse>(statusJson);

        var ports = new List<DigitalPort>();
        foreach (var portStatus in statusData.Switches)
        {
            var state = portStatus.Active ? 1 : 0;
            // Switch 1 reported active becomes DigitalPort(0, 1).
            var port = new DigitalPort(portStatus.SwitchNumber - 1, state);
            ports.Add(port);
        }

        return ports;
    }

    public static List<DigitalPort> ParsePortStates(string statusJson, PortSelector inputSettings)
    {
        var statusData = ParseResult<PortsResponse>(statusJson);

        var ports = new List<DigitalPort>();
        foreach (var portStatus in statusData.Ports)
        {
            var portName = portStatus.PortName;
            // Only names containing input in any letter case are kept.
            if (!StringExtensions.ContainsIgnoreCase(portName, "input"))
            {
                continue;
            }
            // The trailing digits are read as the number, so "input1" gives 1 and a two-digit
            // name such as "input12" gives 12.
            var digitStart = portName.Length;
            while (digitStart > 0 && Char.IsDigit(portName[digitStart - 1]))
            {
                digitStart--;
            }
            var localNumberAsString = portName.Substring(digitStart);
            int localNumber;
            // A name with no trailing digits leaves an empty string that fails to parse and is
            // skipped, as does a digit run too large for an int.
            if (!Int32.TryParse(localNumberAsString, out localNumber))
            {
                continue;
            }

            // The name match is exact and case-sensitive; a toggled state of 0 becomes 1 and 1
            // becomes 0.
            if (portName == inputSettings.Name && inputSettings.IsToggle)
            {
                portStatus.State = 1 - portStatus.State;
            }

            // input3 becomes port 2.
            var port = new DigitalPort(localNumber - 1, portStatus.State);
            ports.Add(port);
        }

        return ports;
    }

    private static T0 ParseResult<T0>(string responseJson)
    {
        var responseJObject = JsonConvert.DeserializeObject<ApiResponse>(responseJson);
        if (!responseJObject.Success)
        {
            throw new Basic.Device.Alarm.DigitalOutputs.DigitalOutputsControllerException(string.Format("Device error occurs during request processing: {0}", responseJson));
        }

        var jsonObject = (JObject)responseJObject.Result;
        var deserializedObject = jsonObject.ToObject<T0>();
        return deserializedObject;
    }
}
