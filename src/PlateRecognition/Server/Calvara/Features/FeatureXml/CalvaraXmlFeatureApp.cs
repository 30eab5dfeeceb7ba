/*
 * Maps an "app" element. Every field is plain text, so Fps and Channels are parsed later by GetFps
 * and GetChannelCount, which fall back to 0. Type drives the general, templates or channels
 * classification.
 */
using System;
using System.Xml.Serialization;

namespace PlateRecognition.Server.Calvara.Features.FeatureXml
{
    [Serializable]
    public class CalvaraXmlFeatureApp
    {
        [XmlElement("type")]
        public string Type { get; set; }

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }

        [XmlElement("fps")]
        public string Fps { get; set; }

        [XmlElement("channels")]
        public string Channels { get; set; }

        [XmlElement("country")]
        public CalvaraXmlFeatureCountry CalvaraXmlFeatureCountry { get; set; }
    }
}
