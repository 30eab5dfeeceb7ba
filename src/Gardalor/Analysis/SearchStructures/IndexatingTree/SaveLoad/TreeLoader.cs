/*
 * Loads the index tree from a stream into the root node given at construction. It wraps the stream
 * in an XmlReader with the shared reader settings and passes that reader to IndexTreeXmlReader.
 * Load returns true whenever reading finishes without throwing.
 */
using System.IO;
using System.Xml;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures.IndexatingTree.SaveLoad
{
    public class TreeLoader<T> : IIndexateStructureLoader<T>
    {
        private readonly IndexNode<T> _treeRoot;

        public TreeLoader(IndexNode<T> treeRoot)
        {
            _treeRoot = treeRoot;
        }

        public bool Load(Stream fileStream, IObjectSerializator<T> serializator)
        {
            var treeReader = new IndexTreeXmlReader<T>(serializator);
            var xmlReader = XmlReader.Create(fileStream, TreeXmlConstants.ReaderSettings);
            treeReader.ReadFromXml(xmlReader, _treeRoot);
            return true;
        }
    }
}
