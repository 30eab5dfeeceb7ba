/*
 * Maps a "country" element. Order and code must be integers, or deserialization of the whole file
 * fails. Repeated "type", "allowed" and "inverse" children each fill their own list of plate
 * templates.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PlateRecognition.Server.Calvara.Features.FeatureXml
{
    [Serializable]
    public class CalvaraXmlFeatureCountry
    {
        [XmlElement("order")]
        public int ActivateOrder { get; set; }

        [XmlElement("code")]
        public int IsoCode { get; set; }

        [XmlElement("type")]
        public List<CalvaraXmlPlateTemplate> PlateTemplates { get; set; }

        [XmlElement("allowed")]
        public List<CalvaraXmlPlateTemplate> AllowedPlateTemplates { get; set; }

        [XmlElement("inverse")]
        public List<CalvaraXmlPlateTemplate> InversePlateTemplates { get; set; }
    }
}
