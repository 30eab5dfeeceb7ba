/*
 * Writes the tree under the given root to a stream as indented XML without a declaration, through
 * IndexTreeXmlWriter. The writer is flushed before the stream is closed, so buffered XML reaches
 * the stream; Save closes the caller's stream, so it cannot be reused afterwards. DefaultFileName
 * reports IndexTree.xml.
 */
using System.IO;
using System.Xml;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures.IndexatingTree.SaveLoad
{
    public class TreeSaver<T> : IIndexateStructureSaver<T>
    {
        private readonly IndexNode<T> _treeRoot;

        public TreeSaver(IndexNode<T> treeRoot)
        {
            _treeRoot = treeRoot;
        }

        public void Save(Stream saveStream, IObjectSerializator<T> serializator)
        {
            var treeWriter = new IndexTreeXmlWriter<T>(serializator);
            var xmlWriter = XmlWriter.Create(saveStream, TreeXmlConstants.WriterSettings);
            treeWriter.WriteRootNode(xmlWriter, _treeRoot);

            xmlWriter.Flush();
            saveStream.Close();
        }

        public string DefaultFileName { get { return TreeXmlConstants.DefaultFileName; } }
    }
}
