/*
 * XML entry grouping features under an id. GetAvailableFeatures compares this id with the loaded
 * key's vendor, not with its key id.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AutoVPRSPlugin.Core.Settings
{
    [Serializable]
    public class HaspKeySerie
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("feature")]
        public List<Feature> Features { get; set; }
    }
}
