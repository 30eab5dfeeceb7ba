/*
 * Holds the element names and default file name for the index tree XML. Writer settings indent the
 * output and omit the XML declaration; reader settings skip whitespace, and both are shared by the
 * tree saver and loader.
 */
using System.Xml;

public static class TreeXmlConstants
{
    public const string DefaultFileName = "IndexTree.xml";
    public const string TreeTag = "tree";
    public const string NodeTag = "node";
    public const string IndexTag = "index";
    public const string BranchSimilarValueTag = "branchSimilarValue";
    public const string ObjectTag = "object";

    public static readonly XmlWriterSettings WriterSettings = new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true };
    public static readonly XmlReaderSettings ReaderSettings = new XmlReaderSettings { IgnoreWhitespace = true };
}
