using System;
using System.Xml;

public abstract class XmlHelper
{
    public const char ListSeparator = ';';

    //Ищет в документе "dc" подузел заданный через xPath "nodeName" у документа либо родительского узла "nd"
    //Если же не находит, то создает этот узел (как потомка nd, или как потомка корневого узла dc)
    public static XmlNode GetOrCreateElement(XmlDocument dc, XmlNode nd, string nodeName)
    {
        XmlNode node;
        // nodeName is used as an XPath expression and only the first match is taken. When nothing
        // matches, the new element is added under nd, not under the document root.
        node = nd.SelectSingleNode(nodeName);
        if (node == null)
        {
            node = dc.CreateElement(nodeName);
            nd.AppendChild(node);
        }
        return node;
    }

    //Вставить значение свойства: если оно отсутствует, то создать, иначе – модифицировать
    public static void SetElementText(XmlDocument dc, XmlNode nd, string propertyName, object value)
    {
        XmlNode node = GetOrCreateElement(dc, nd, propertyName);
        node.InnerText = value.ToString();
    }

    /// <summary>
    /// Reading through this method changes the node: an absent attribute is added with an empty
    /// value, and that value is saved with the document.
    /// </summary>
    public static XmlAttribute GetOrCreateAttribute(XmlDocument dc, XmlNode node, string attrName)
    {
        XmlAttribute at = node.Attributes[attrName];
        if (at == null)
        {
            at = dc.CreateAttribute(attrName);
            node.Attributes.Append(at);
        }
        return at;
    }

    /// <summary>
    /// Unlike GetOrCreateAttribute, this returns null for an absent attribute and leaves the node
    /// unchanged.
    /// </summary>
    public static XmlAttribute GetAttribute(XmlDocument dc, XmlNode node, string attrName)
    {
        XmlAttribute at = node.Attributes[attrName];
        return at;
    }
    public static XmlNode AppendNewElement(XmlDocument dc, XmlNode nd, string nodeName)
    {
        XmlNode node;
        node = dc.CreateElement(nodeName);
        nd.AppendChild(node);
        return node;
    }

    //Вставить значение атрибута: если оно отсутствует, то создать, иначе – модифицировать
    public static void SetAttributeValue(XmlDocument dc, XmlNode node, string attrName, object value)
    {
        XmlAttribute at = GetOrCreateAttribute(dc, node, attrName);
        at.Value = value.ToString();
    }

    /// <summary>
    /// Only the first node that matches nodeName is tested. The attribute value must equal
    /// expectedAttrValue exactly, case included, or null is returned.
    /// </summary>
    public static XmlNode FindChildWithAttribute(XmlNode nd, string nodeName, string attrName, string expectedAttrValue)
    {
        if (nd == null) return null;
        XmlNode node = nd.SelectSingleNode(nodeName);
        if (node != null)
        {
            XmlAttribute at = node.Attributes[attrName];
            if (at == null || !expectedAttrValue.Equals(at.Value))
            {
                //Такого узла не существует – ключ не совпадает
                node = null;
            }
        }
        return node;
    }
    
    public static XmlNodeList GetChildNodesByPath(XmlDocument dc, string nodeName)
    {
        // Searches under the document's root element, skipping any XML declaration before it.
        XmlNode node = dc.DocumentElement.SelectSingleNode(nodeName);
        if (node != null) return node.ChildNodes;
        return null;
    }

    // The elements of the given local name (any namespace) anywhere under the node, as the cameras' event replies are read.
    public static System.Collections.Generic.IEnumerable<System.Xml.Linq.XElement> FindElements(System.Xml.Linq.XContainer node, string localName)
    {
        return System.Linq.Enumerable.Where(node.Descendants(), e => e.Name.LocalName == localName);
    }

    protected XmlHelper()
    {
    }
}
