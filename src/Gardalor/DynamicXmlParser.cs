using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Xml.Linq;

namespace Gardalor
{
    /// <summary>
    /// An XML document read through dynamic member names (the XML queries, the monitoring server's settings): a child
    /// element with children of its own is read as another parser, one without as its text, an attribute as its
    /// value; a name the element does not have reads as null. Children are the child elements read so, in order.
    /// </summary>
    public class DynamicXmlParser : DynamicObject
    {
        private readonly XElement _element;

        public DynamicXmlParser(string fileName)
            : this(XDocument.Load(fileName).Root)
        {
        }

        private DynamicXmlParser(XElement element)
        {
            _element = element;
        }

        /// <summary>Reads the document from its text, keeping its white space when asked.</summary>
        public static DynamicXmlParser CreateFromString(string xml, bool preserveWhitespace)
        {
            return new DynamicXmlParser(XDocument.Parse(xml, preserveWhitespace ? LoadOptions.PreserveWhitespace : LoadOptions.None).Root);
        }

        public List<object> Children
        {
            get { return _element.Elements().Select(Read).ToList(); }
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            var child = _element.Elements().FirstOrDefault(e => e.Name.LocalName == binder.Name);
            if (child != null)
                result = Read(child);
            else
            {
                var attribute = _element.Attributes().FirstOrDefault(a => a.Name.LocalName == binder.Name);
                result = attribute == null ? null : attribute.Value;
            }
            return true;
        }

        private static object Read(XElement element)
        {
            return element.HasElements ? new DynamicXmlParser(element) : (object)element.Value;
        }

        public override string ToString()
        {
            return _element.Value;
        }
    }
}
