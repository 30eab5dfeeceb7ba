using System.Collections.Generic;
using System.Xml;

namespace Gardalor.ParserXml
{
    /// <summary>
    /// Reads one XML element into an info value, tag by tag, through the routines the derived reader lists
    /// in ReadRoutines, then fills the target with it. Called on an element, it reads that element's
    /// content up to its end tag; called at the start of a document, it reads the whole document (its root
    /// tag included). A routine is called on the start tag of its element and leaves the reader on that
    /// element's end tag (or on the element itself when it is empty).
    /// </summary>
    public abstract class BaseXmlParser<TTarget, TInfo>
        where TTarget : IFillable<TInfo>
        where TInfo : new()
    {
        public delegate void ReadTagInfo(XmlReader reader, ref TInfo info);

        protected abstract Dictionary<string, ReadTagInfo> ReadRoutines { get; }

        protected virtual void SetDefaultParams(ref TInfo info)
        {
        }

        public void ReadFromXml(XmlReader reader, TTarget target)
        {
            TInfo info = new TInfo();
            SetDefaultParams(ref info);

            int depth = -1;
            bool onElement = reader.NodeType == XmlNodeType.Element;
            if (onElement)
                depth = reader.Depth;

            if (!onElement || !reader.IsEmptyElement)
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                        break;
                    if (reader.NodeType != XmlNodeType.Element)
                        continue;

                    ReadTagInfo routine;
                    if (ReadRoutines.TryGetValue(reader.Name, out routine))
                        routine(reader, ref info);
                    else
                        XmlValueReader.SkipElement(reader);
                }
            }
            target.Fill(info);
        }
    }
}
