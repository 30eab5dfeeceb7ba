/*
 * Keeps a running table of named counter values from XML notification messages and reports it as a
 * text event. CreateCounterEvent passes every NotificationMessage descendant to UpdateCounters,
 * which stores a value for each message whose topic passes the "Counter" check, and then formats
 * the whole table. The table outlives each call, so counters seen in earlier documents still
 * appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Basic.Device.Analysts.InformationStrings;
using System.Xml.Linq;

internal class CounterEventParser
{
    public CameraBuiltInUpdatingInformationStringsEvent CreateCounterEvent(System.Xml.Linq.XContainer b)
    {
        List<XElement> messages = b.Descendants("NotificationMessage").ToList();
        UpdateCounters(messages);
        // Each entry becomes "name: value", e.g. key People with 3 gives "People: 3".
        List<string> lines = _counters.Select(counter => ($"{counter.Key}: {counter.Value}")).ToList();
        CameraBuiltInUpdatingInformationStringsEvent counterEvent = new CameraBuiltInUpdatingInformationStringsEvent(lines);
        return counterEvent;
    }

    private static int GetCounterValue(XContainer b)
    {
        XElement data = b.Descendants("Data").FirstOrDefault();
        XAttribute valueAttribute = data?.Element("SimpleItem")?.Attribute("Value");
        // A missing Data, SimpleItem or Value attribute yields 0; a non-integer Value makes
        // int.Parse throw.
        if (valueAttribute == null) return 0;
        int value = int.Parse(valueAttribute.Value);
        return value;
    }

    private void UpdateCounters(IEnumerable<XContainer> b)
    {
        foreach (XContainer message in b)
        {
            string topic = RawEventParser.GetTopic(message);
            if (topic != null)
            {
                bool isCounter = NumberParser.Contains(topic, "Counter");
                if (isCounter)
                {
                    string counterName = RawEventParser.GetTopicName(topic);
                    int value = GetCounterValue(message);
                    // Assigning through the indexer overwrites, so the last message for a name
                    // wins.
                    _counters[counterName] = value;
                }
            }
        }
    }

    private readonly Dictionary<string, int> _counters = new Dictionary<string, int>();
}
