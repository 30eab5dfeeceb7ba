/*
 * Extracts alarm port states from a device's text response with named-group regexes. Each
 * "AlarmOutput.N=value" or "AlarmInput.N=value" match becomes a DigitalPort with a zero-based
 * index. Its state is 1 for "true" in any case and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;

static class DigitalPortParser
{
  public static List<DigitalPort> ParseDigitalOutputs(string value)
  {
    var result = ParsePorts(value, OutputRegex);

    return result;
  } // ParseDigitalOutputs

  public static List<DigitalPort> ParseDigitalInputs(string line)
  {
    var result = ParsePorts(line, InputRegex);

    return result;
  }

  private static List<DigitalPort> ParsePorts(string value, Regex regex)
  {
    var result = new List<DigitalPort>();

    var matches = regex.Matches(value);
    foreach (Match match in matches)
    {
      // The device counts ports from one, so AlarmOutput.1 becomes index 0. A digit run too large
      // for Int32 makes int.Parse throw.
      var index = int.Parse(match.Groups["index"].Value) - 1;

      // Any other text, including an empty value, counts as 0.
      var state = match.Groups["value"].Value.Equals("true", StringComparison.InvariantCultureIgnoreCase) ? 1 : 0;

      var port = new DigitalPort(index, state);
      result.Add(port);
    }

    return result;
  } // ParsePorts

  /// <summary>
  /// The value group takes every non-space character after '=', so "AlarmOutput.2=True" gives index
  /// 1 with state 1.
  /// </summary>
  private static readonly Regex OutputRegex =
    new Regex(@"AlarmOutput.(?<index>\d+)=(?<value>\S*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

  private static readonly Regex InputRegex =
    new Regex(@"AlarmInput.(?<index>\d+)=(?<value>\S*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
} // DigitalPortParser
