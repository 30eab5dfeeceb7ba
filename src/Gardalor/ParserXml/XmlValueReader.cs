using System;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Gardalor.ParserXml
{
    /// <summary>
    /// Reads the text of the element the reader stands on (its start tag) and leaves the reader on the
    /// element's end tag, as the routines of BaseXmlParser expect. Numbers use the invariant culture, as the
    /// writers do.
    /// </summary>
    public static class XmlValueReader
    {
        public static string ReadString(XmlReader reader)
        {
            if (reader.IsEmptyElement)
                return string.Empty;
            reader.Read();
            if (reader.NodeType == XmlNodeType.EndElement)
                return string.Empty;
            string value = reader.Value;
            reader.Read();
            return value;
        }

        public static int ReadInt(XmlReader reader)
        {
            return int.Parse(ReadString(reader), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public static double ReadDouble(XmlReader reader)
        {
            return double.Parse(ReadString(reader), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static int[] ReadIntArray(XmlReader reader)
        {
            return ReadString(reader)
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture))
                .ToArray();
        }

        public static string FormatIntArray(int[] values)
        {
            return string.Join(" ", values.Select(v => v.ToString(CultureInfo.InvariantCulture)));
        }

        public static string GetValueString(XmlReader reader)
        {
            return ReadString(reader);
        }

        public static int GetValueInt(XmlReader reader)
        {
            return ReadInt(reader);
        }

        public static double GetValueDouble(XmlReader reader)
        {
            return ReadDouble(reader);
        }

        public static void CheckElementName(XmlReader reader, string name)
        {
            if (reader.NodeType != XmlNodeType.Element || reader.Name != name)
                ReportUnexpectedValue(reader.Name, name);
        }

        public static void ReportUnexpectedValue(string value, string expected)
        {
            throw new XmlException(expected == null
                ? string.Format("Unexpected '{0}'", value)
                : string.Format("Unexpected '{0}', expected '{1}'", value, expected));
        }

        public static void ThrowFormatError()
        {
            throw new XmlException("Wrong file format");
        }

        /// <summary>
        /// Passes over an element no routine reads, leaving the reader on its end tag.
        /// </summary>
        internal static void SkipElement(XmlReader reader)
        {
            if (reader.IsEmptyElement)
                return;
            int depth = reader.Depth;
            while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth))
            {
            }
        }
    }
}
