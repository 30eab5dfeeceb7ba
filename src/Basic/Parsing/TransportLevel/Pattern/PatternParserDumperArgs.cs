using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using Basic.Parsing.TransportLevel.Custom;
namespace Basic.Parsing.TransportLevel.Pattern
{
    [Serializable]
    public class PatternParserDumperArgs
    {
        /// <summary>
        /// hexBinary keeps the pattern readable as hex text in the XML; the default would be
        /// base64.
        /// </summary>
        [XmlElement("FirstPattern",
            DataType = "hexBinary"   // Пишем так, чтобы данные были в виде текста - Удобно для редактирования. По умолчанию - base64. Громоздко. .
        )]
        public List<byte> FirstPattern { get; set; }

        [XmlElement("LastPattern",
            DataType = "hexBinary"   // Пишем так, чтобы данные были в виде текста - Удобно для редактирования. По умолчанию - base64. Громоздко.
        )]
        public List<byte> LastPattern { get; set; }

        [XmlElement("IncomingBorder")]
        public IncomingBorder IncomingBorder { get; set; }

        /// <summary>
        /// The lists are stored as given, not copied, so later changes by the caller show up here.
        /// </summary>
        public PatternParserDumperArgs(List<byte> firstPattern, List<byte> lastPattern, IncomingBorder incomingBorder)
        {
            FirstPattern = firstPattern;
            LastPattern = lastPattern;
            this.IncomingBorder = incomingBorder;
        }

        /// <summary>
        /// A parameterless constructor is required by XmlSerializer.
        /// </summary>
        public PatternParserDumperArgs()
        {
        }
    }
}
