/*
 * One licence feature from the features XML. GetAvailableFeatures matches it by id against the
 * key's features and skips it when Disabled is set.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AutoVPRSPlugin.Core.Settings
{
    [Serializable]
    public class Feature
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("app")]
        public List<SubFeature> SubFeatures { get; set; }

        [XmlElement("disabled")]
        public bool Disabled { get; set; }
    }
}
