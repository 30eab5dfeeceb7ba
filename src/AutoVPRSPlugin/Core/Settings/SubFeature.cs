/*
 * One application entry under a feature, read from XML: its name, description, fps and channels
 * kept as raw strings, and an optional country template.
 */
using System;
using System.Xml.Serialization;

namespace AutoVPRSPlugin.Core.Settings
{
    [Serializable]
    public class SubFeature
    {
        [XmlElement("type")]
        public string SubType { get; set; }

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }

        [XmlElement("fps")]
        public string Fps { get; set; }

        [XmlElement("channels")]
        public string Channels { get; set; }

        [XmlElement("country")]
        public CountryTemplate CountryTemplates { get; set; }
    }
}
