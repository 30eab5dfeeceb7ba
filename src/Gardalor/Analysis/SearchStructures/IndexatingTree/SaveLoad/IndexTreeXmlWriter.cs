/*
 * Writes an index tree as XML: a tree element holding the root's branch value, then one node
 * element per child, written recursively. Each node element carries its branch value and, only
 * when it holds an object, the serialized object and its index, followed by its own children
 * nested inside. Branch values and indexes are formatted with the invariant culture, so the text
 * does not depend on the machine's locale.
 */
using System.Globalization;
using System.Xml;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures.IndexatingTree.SaveLoad
{
    public abstract class BaseIndexTreeXmlWriter<T>
    {
        private readonly IObjectSerializator<T> _objectSerializator;

        public abstract void WriteRootNode(XmlWriter writer, IndexNode<T> treeNode);

        protected BaseIndexTreeXmlWriter(IObjectSerializator<T> objectSerializator)
        {
            _objectSerializator = objectSerializator;
        }

        /// <summary>
        /// Serializes the node's object with the serializer given at construction; a node without
        /// an object gives an empty string.
        /// </summary>
        protected string GetObjectString(IndexNode<T> node)
        {
            if (!node.HasObject) return "";
            var objectValue = node.Object;
            return _objectSerializator.GetObjectString(objectValue);
        }
    }

    public class IndexTreeXmlWriter<T> : BaseIndexTreeXmlWriter<T>
    {
        public IndexTreeXmlWriter(IObjectSerializator<T> objectSerializator)
            : base(objectSerializator)
        {
        }

        /// <summary>
        /// The root's own object and index are never written, only its branch value and children.
        /// </summary>
        public override void WriteRootNode(XmlWriter writer, IndexNode<T> rootNode)
        {
            writer.WriteStartElement(TreeXmlConstants.TreeTag);

            writer.WriteStartElement(TreeXmlConstants.BranchSimilarValueTag);
            writer.WriteString(rootNode.BranchSimilarValue.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            foreach (IndexNode<T> child in rootNode.Children)
            {
                WriteNode(writer, child);
            }

            writer.WriteEndElement();
        }

        private void WriteNode(XmlWriter writer, IndexNode<T> treeNode)
        {
            writer.WriteStartElement(TreeXmlConstants.NodeTag);

            writer.WriteStartElement(TreeXmlConstants.BranchSimilarValueTag);
            writer.WriteString(treeNode.BranchSimilarValue.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            // Writes object and index together, so every node element this writer produces has
            // either both or neither.
            if (treeNode.HasObject)
            {
                string objectString = GetObjectString(treeNode);
                writer.WriteStartElement(TreeXmlConstants.ObjectTag);
                writer.WriteString(objectString);
                writer.WriteEndElement();

                writer.WriteStartElement(TreeXmlConstants.IndexTag);
                writer.WriteString(treeNode.Index.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

            foreach (IndexNode<T> child in treeNode.Children)
            {
                WriteNode(writer, child);
            }

            writer.WriteEndElement();
        }
    }
}
