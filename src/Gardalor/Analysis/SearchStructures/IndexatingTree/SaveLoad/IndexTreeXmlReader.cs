/*
 * Reads index tree XML back into IndexNode objects. BaseTreeXmlReader holds the object serializer
 * and the tag handlers shared by both readers, and each handler stores one value into the
 * IndexNodeInfo passed by ref. IndexTreeXmlReader maps the tree tag, the root's branch value and
 * its top-level node tags. Each top-level node is read by the nested IndexNodeXmlReader, which
 * maps object, index, branch value and node tags and reads deeper node tags with itself. Both
 * readers start each info with HasObject false.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;
using Gardalor.ParserXml;

namespace Gardalor.Analysis.SearchStructures.IndexatingTree.SaveLoad
{
    [Serializable]
    public abstract class BaseTreeXmlReader<T> : BaseXmlParser<IndexNode<T>, IndexNodeInfo<T>>
    {
        private readonly IObjectSerializator<T> _objectSerializator;

        protected BaseTreeXmlReader(IObjectSerializator<T> objectSerializator)
        {
            _objectSerializator = objectSerializator;
        }

        /// <summary>
        /// Deserializes the element text through the serializer and marks the info as holding an
        /// object, which is what makes Fill copy the index and object onto the node.
        /// </summary>
        protected void GetObject(XmlReader reader, ref IndexNodeInfo<T> info)
        {
            string objectValue = XmlValueReader.GetValueString(reader);
            info.ContainedObject = _objectSerializator.GetDeserializedObject(objectValue);
            info.HasObject = true;
        }

        protected void GetBranchSimilarValue(XmlReader reader, ref IndexNodeInfo<T> info)
        {
            info.BranchSimilarValue = XmlValueReader.GetValueDouble(reader);
        }

        /// <summary>
        /// Stores the index even when no object tag was read, but Fill applies it only when
        /// GetObject has set HasObject.
        /// </summary>
        protected void GetIndex(XmlReader reader, ref IndexNodeInfo<T> info)
        {
            info.Index = XmlValueReader.GetValueInt(reader);
        }
    }

    [Serializable]
    public class IndexTreeXmlReader<T> : BaseTreeXmlReader<T>
    {
        /// <summary>
        /// Holds the root-level tag table. It has no object or index entries, so tags of those
        /// names get no handler at the root.
        /// </summary>
        private readonly Dictionary<string, ReadTagInfo> _routines;
        /// <summary>
        /// One nested reader is created per tree reader and reused for every top-level node.
        /// </summary>
        private readonly IndexNodeXmlReader _nodeReader;

        public IndexTreeXmlReader(IObjectSerializator<T> objectSerializator)
            : base(objectSerializator)
        {
            _nodeReader = new IndexNodeXmlReader(objectSerializator);
            _routines = new Dictionary<string, ReadTagInfo>
                {
                    {TreeXmlConstants.TreeTag, GetRoot},
                    {TreeXmlConstants.NodeTag, GetChildNode},
                    {TreeXmlConstants.BranchSimilarValueTag, GetBranchSimilarValue}
                };
        }

        private static void GetRoot(XmlReader reader, ref IndexNodeInfo<T> info)
        {
            //  Nothing to do
        }

        /// <summary>
        /// Reads each top-level node tag into a fresh IndexNode through the nested reader and
        /// appends it to the root's children. The list is created only when the first node appears;
        /// a root without nodes leaves Children null, and Fill then swaps in an empty list.
        /// </summary>
        private void GetChildNode(XmlReader reader, ref IndexNodeInfo<T> info)
        {
            IndexNode<T> indexNode = new IndexNode<T>();
            _nodeReader.ReadFromXml(reader, indexNode);
            if (info.Children == null)
            {
                info.Children = new List<IndexNode<T>>();
            }
            info.Children.Add(indexNode);
        }

        /// <summary>
        /// Starting without an object makes Fill leave the root's object fields as they are.
        /// </summary>
        protected override void SetDefaultParams(ref IndexNodeInfo<T> info)
        {
            info.HasObject = false;
        }

        protected override Dictionary<string, ReadTagInfo> ReadRoutines { get { return _routines; } }

        [Serializable]
        private class IndexNodeXmlReader : BaseTreeXmlReader<T>
        {
            private readonly Dictionary<string, ReadTagInfo> _routines;

            public IndexNodeXmlReader(IObjectSerializator<T> objectSerializator)
                : base(objectSerializator)
            {
                _routines = new Dictionary<string, ReadTagInfo>
                    {
                        {TreeXmlConstants.ObjectTag, GetObject},
                        {TreeXmlConstants.IndexTag, GetIndex},
                        {TreeXmlConstants.BranchSimilarValueTag, GetBranchSimilarValue},
                        {TreeXmlConstants.NodeTag, GetNode}
                    };
            }

            /// <summary>
            /// Reads a nested node with this same reader, so each level of depth is one more call,
            /// and appends the result to the current node's children.
            /// </summary>
            private void GetNode(XmlReader reader, ref IndexNodeInfo<T> info)
            {
                IndexNode<T> indexNode = new IndexNode<T>();
                ReadFromXml(reader, indexNode);

                if (info.Children == null)
                {
                    info.Children = new List<IndexNode<T>>();
                }
                info.Children.Add(indexNode);

            }

            /// <summary>
            /// Resets HasObject for each node, so a node without an object tag gets no index or
            /// object from Fill.
            /// </summary>
            protected override void SetDefaultParams(ref IndexNodeInfo<T> info)
            {
                info.HasObject = false;
            }

            protected override Dictionary<string, ReadTagInfo> ReadRoutines { get { return _routines; } }
        }
    }
}
