using System;
using System.Collections.Generic;
using Gardalor.IpDevices.IO;

/// <summary>
/// DynacolorIoController.cs reads its outputs through it. The ports of the camera's
/// "/cgi-bin/admin/eventdata.cgi?action=get&amp;group=IO" reply. No file gives that reply's layout; chosen the plainest of
/// the CGI's "action=get" family: "name=value" lines, the outputs "DO&lt;n&gt;" and the inputs "DI&lt;n&gt;" numbered from
/// 1 (as output.cgi numbers them), value 1 = on; port n is index n - 1.
/// </summary>
internal static class Dynacolor_IO_Helper
{
    public static IEnumerable<DigitalPort> GetDigitalOutputPorts(String response)
    {
        return GetPorts(response, "DO");
    }

    public static IEnumerable<DigitalPort> GetDigitalInputPorts(String response)
    {
        return GetPorts(response, "DI");
    }

    private static IEnumerable<DigitalPort> GetPorts(String response, String prefix)
    {
        var ports = new List<DigitalPort>();
        foreach (var line in response.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = line.IndexOf('=');
            int number, state;
            if (eq > prefix.Length && line.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                && Int32.TryParse(line.Substring(prefix.Length, eq - prefix.Length), out number)
                && Int32.TryParse(line.Substring(eq + 1).Trim(), out state))
                ports.Add(new DigitalPort(number - 1, state));
        }
        return ports;
    }
}
