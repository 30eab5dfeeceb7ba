using System.Collections.Generic;
using System.Xml.Serialization;

namespace Localization.Xml
{
    /// <summary>
    /// One language resource: &lt;Localization Language="ru-RU"&gt; with one &lt;String&gt; element a key.
    /// </summary>
    [XmlRoot("Localization")]
    public class LocalizationXmlFile
    {
        [XmlAttribute("Language")]
        public string Language { get; set; }

        [XmlElement("String")]
        public List<LocalizationXmlString> Strings { get; set; }
    }

    /// <summary>
    /// &lt;String Key="Common.MsgIncorrectConfig" Target="1" Translate="0"&gt;text&lt;/String&gt;
    /// </summary>
    public class LocalizationXmlString
    {
        [XmlAttribute("Key")]
        public string Key { get; set; }

        [XmlAttribute("Target")]
        public LocalizationTarget Target { get; set; }

        [XmlAttribute("Translate")]
        public TranslationOptions Translate { get; set; }

        [XmlText]
        public string Text { get; set; }
    }
}
