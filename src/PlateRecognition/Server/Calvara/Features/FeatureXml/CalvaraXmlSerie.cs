/*
 * Maps a "serie" element: id and name are attributes kept as text, and repeated "feature" children
 * form Features.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PlateRecognition.Server.Calvara.Features.FeatureXml
{
    [Serializable]
    public class CalvaraXmlSerie
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("feature")]
        public List<CalvaraXmlFeature> Features { get; set; }
    }
}
