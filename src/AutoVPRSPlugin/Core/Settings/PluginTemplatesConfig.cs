/*
 * XML shape of the plugin templates file: a root element holding repeated "country" elements,
 * which are read into Countries.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PlateRecognition.Server.Calvara.Features.FeatureXml;

namespace AutoVPRSPlugin.Core.Settings
{
    [Serializable]
    public class PluginTemplatesConfig
    {
        [XmlElement("country")]
        public List<CalvaraXmlFeatureCountry> Countries { get; set; }
    }
}
