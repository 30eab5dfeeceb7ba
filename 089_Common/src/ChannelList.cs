/*
 * Keeps channel display settings as an array mirrored by the children of one "Channels" element,
 * found or created under the given parent. Loading reads each child into a ChannelDisplaySettings,
 * and assigning Channels clears the element and rewrites it from the array.
 */
using System.Xml;

public class ChannelList :  IXmlSectionInitializer
{
    private const string ChannelsNodeName        = "Channels";
    private XmlNode  _channelsNode;
    private XmlDocument _document;

    public ChannelDisplaySettings[]  Channels
    {
        get
        {
            return _channels;
        }
        set
        {
            _channels = value;
            // Changes made to items of the returned array stay unsaved until Channels is set again
            // or SaveChannels runs.
            SaveChannels();
        }
    }
    ChannelDisplaySettings[]  _channels;

    public ChannelList(XmlDocument dc, XmlNode nd)
    {
        _document = dc;
        LoadChannels(dc, nd);
    }

    public void LoadChannels(XmlDocument dc, XmlNode nd)
    {
        _channelsNode             = XmlHelper.GetOrCreateElement(dc, nd,            ChannelsNodeName);

        {
            int idx, n;
            XmlNode nodeProp;
            XmlNodeList nl           = _channelsNode.ChildNodes;
            // A Channels element with no children gives null, not an empty array.
            n = nl.Count; if (n == 0)
            {
                _channels = null; return;
            }
            _channels = new ChannelDisplaySettings[n];
            for (idx = 0; idx < n; idx++)
            {
                nodeProp = nl[idx];
                _channels[idx] = ChannelDisplaySettings.FromXml(dc, nodeProp);
            }
        }
    }

    public void SaveChannels()
    {
        // SaveToXml appends a new element for each item, so clearing first keeps entries from
        // doubling on every save.
        _channelsNode.RemoveAll();
        if (_channels == null) return;
        {
            int idx, n = _channels.Length;
            for (idx = 0; idx < n; idx++)
            {
                _channels[idx].SaveToXml(_document, _channelsNode);
            }
        }
    }
}
