/*
 * Maps a "feature" element: the id attribute is kept as text for ParseId, repeated "app" children
 * become AppFeatures, and "disabled" is read as an XML boolean.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PlateRecognition.Server.Calvara.Features.FeatureXml
{
    [Serializable]
    public class CalvaraXmlFeature
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("app")]
        public List<CalvaraXmlFeatureApp> AppFeatures { get; set; }

        [XmlElement("disabled")]
        public bool Disabled { get; set; }
    }
}
