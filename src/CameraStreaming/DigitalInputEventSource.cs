/*
 * Turns ONVIF event notifications into digital port readings for the base helper. Each message is
 * first kept or dropped by its topic keywords. Its XML is then scanned element by element for name
 * and value attribute pairs that give a port index and a state. A reading goes to
 * AddCurrentDigitalInput only when both were found. ParseDigitalInput is static and keeps no state
 * between calls, so it can be used on any message XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Basic.Device.Alarm.DigitalInputs;
using Basic.Enums;
using Basic.Utils.Network;
using MideDor.DevCon.Onvif.Core;
using MideDor.DevCon.Onvif.Exceptions;
using MideDor.OnvifDeviceManagment;
using MideDor.OnvifEvents;
using MideDor.OnvifMedia;
using Gardalor.RealTimeFrameProviding;

namespace CameraStreaming
{
    public class DigitalInputEventSource : Basic.Device.Alarm.DigitalInputs.DigitalInputsHelperBase<System.Collections.Generic.IEnumerable<MideDor.OnvifEvents.NotificationMessageHolderType>>
    {
/// <summary>
/// The callback goes unchanged to DigitalInputsHelperBase; nothing else is stored here.
/// </summary>
public DigitalInputEventSource(Action<int, int> callback) : base(callback)
    {
    }

protected override void _ProcessDigitalInputsData(IEnumerable<NotificationMessageHolderType> messages)
    {
        foreach (var message in messages)
        {
            // A message is kept when at least one topic element matches one of the four keywords
            // under F6cPt12tTam; the others are skipped before any XML is parsed.
            if (!message.Topic.Any.Any(x => StreamHelpers.IntParser.F6cPt12tTam(x.InnerText, "digitalinput") ||
                                       StreamHelpers.IntParser.F6cPt12tTam(x.InnerText, "alarmin") ||
                                       StreamHelpers.IntParser.F6cPt12tTam(x.InnerText, "port") ||
                                       StreamHelpers.IntParser.F6cPt12tTam(x.InnerText, "relay")))
            {
                continue;
            }

            // The whole message element is parsed, so matching attributes anywhere beneath it
            // count; malformed XML makes XElement.Parse throw, and nothing here catches it.
            var digitalInput = ParseDigitalInput(message.Message.OuterXml);

            if (digitalInput != null)
            {
                AddCurrentDigitalInput(digitalInput);
            }
        }
    }

internal static Gardalor.IpDevices.IO.DigitalPort ParseDigitalInput(string xml)
    {
        // -1 marks a value not yet found, so a device value of -1 is also treated as missing.
        int index = -1;   int state = -1;
        // Declared outside both loops, so once a port or index name appears it stays set for all
        // later attributes and elements.
        bool portFound = false;

        var elements = System.Xml.Linq.XElement.Parse(xml).Descendants();
        foreach (var element in elements)
        {
            // Only an element's first value attribute is used, and every name attribute of that
            // element pairs with it.
            var valueAttribute = element.Attributes().ToList()
                .FirstOrDefault(x => StreamHelpers.IntParser.F6cPt12tTam(x.Name.LocalName, "value"));
            foreach (var nameAttribute in element.Attributes().Where(x => StreamHelpers.IntParser.F6cPt12tTam(x.Name.LocalName, "name")))
            {
                var isIndexName = StreamHelpers.IntParser.F6cPt12tTam(nameAttribute.Value, "token") ||
                         StreamHelpers.IntParser.F6cPt12tTam(nameAttribute.Value, "id");
                var isStateName = StreamHelpers.IntParser.F6cPt12tTam(nameAttribute.Value, "state") ||
                         StreamHelpers.IntParser.F6cPt12tTam(nameAttribute.Value, "data") ||
                         StreamHelpers.IntParser.F6cPt12tTam(nameAttribute.Value, "detected");
                if (!portFound)
                {
                    portFound = StreamHelpers.IntParser.F6cPt12tTam(nameAttribute.Value, "port") ||
                         StreamHelpers.IntParser.F6cPt12tTam(nameAttribute.Value, "index");
                }

                if (portFound)
                {
                    // After a port or index name, any name other than level or a state name is
                    // read as the index. A value that is not numeric is left to the checks below.
                    var isState = StreamHelpers.IntParser.F6cPt12tTam(nameAttribute.Value, "level") || isStateName;

                    if (valueAttribute == null)
                    {
                        // A name with no value attribute skips both this block and the one below.
                        continue;
                    }

                    if (isState)
                    {
                        if (int.TryParse(valueAttribute.Value, out var portState))
                        {
                            state = portState;
                        }
                    }
                    else
                    {
                        if (int.TryParse(valueAttribute.Value, out var portIndex))
                        {
                            index = portIndex;
                        }
                    }
                }


                if (isIndexName || isStateName)
                {
                    if (valueAttribute == null)
                    {
                        break;
                    }

                    // The pattern is unanchored, so the first digit run wins, with an optional
                    // Input before it: Input3 gives 3 and ch12 gives 12.
                    var match = InputIndexRegex.Match(valueAttribute.Value);
                    if (match.Success)
                    {
                        var parsedValue = int.Parse(match.Groups["index"].Value);

                        if (isIndexName)
                        {
                            index = parsedValue;
                        }
                        else
                        {
                            state = parsedValue;
                        }

                        // Each break leaves only this element's name loop, so a later element can
                        // still overwrite index or state.
                        break;
                    }

                    // An index name with no digits in its value still sets index 0.
                    if (isIndexName)
                    {
                        index = 0;
                        break;
                    }

                    // A digit-free state value such as true or false becomes 1 or 0.
                    if (bool.TryParse(valueAttribute.Value, out var boolValue))
                    {
                        state = boolValue ? 1 : 0;
                        break;
                    }

                    if (!int.TryParse(valueAttribute.Value, out var intValue))
                    {
                        break;
                    }

                    state = intValue;

                    break;
                }
            }
        }

        if (index != -1 && state != -1)
        {
            return new Gardalor.IpDevices.IO.DigitalPort(index, state);
        }
        return null;
    }

private static readonly System.Text.RegularExpressions.Regex InputIndexRegex =
        new System.Text.RegularExpressions.Regex("(Input)?(?<index>\\d+)");
    }
}
