/*
 * Reads one strongClassifier element into a Classifier2, routing threshold and weakClassifier
 * child elements through a static handler table. Weak classifiers are parsed by stepping the
 * XmlReader node by node in a fixed order: featureIndex, then weight. Inside featureIndex come the
 * feature type and a list of integer arrays. Each weak classifier becomes a WeightedObject
 * appended to the ObjectGroup's tracks.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using Gardalor.Analysis;
using Gardalor.ParserXml;

namespace Gardalor.Analysis.Classifier
{
    public class StrongClassifierXmlReader : BaseXmlParser<Classifier2 , ObjectGroup>
    {
        private static readonly Dictionary<string, ReadTagInfo> Routines;
        static StrongClassifierXmlReader()
        {
            Routines = new Dictionary<string, ReadTagInfo>
            {
                { "threshold", GetThreshold },
                { "weakClassifier", GetWeakClassifier }
            };
        }

        private static void GetThreshold(XmlReader reader, ref ObjectGroup info)
        {
            // A later threshold element overwrites an earlier one.
            info.threshold = XmlValueReader.ReadDouble(reader);
        }

        private static void GetWeakClassifier(XmlReader reader, ref ObjectGroup info)
        {
            // Each Read is expected to land directly on the next element, and CheckElementName
            // enforces the order featureIndex, then weight.
            reader.Read();
            XmlValueReader.CheckElementName(reader, "featureIndex");
            var featureIndex = new LayerStack();
            FillFeatureIndex(reader, featureIndex);

            reader.Read();
            XmlValueReader.CheckElementName(reader, "weight");
            double weight = XmlValueReader.ReadDouble(reader);

            var weakClassifier = new WeightedObject {Item = featureIndex, Weight = weight};
            info.tracks.Add(weakClassifier);

            reader.Read();
        }

        private static void FillFeatureIndex(XmlReader reader, LayerStack index)
        {
            reader.Read();
            XmlValueReader.CheckElementName(reader, "featureType");
            // Steps onto the text node, whose Value is the operator name. The following Read
            // reaches the featureType end tag.
            reader.Read();

            var featureType = reader.Value;
            index.level = ClassifierXmlNames.OperatorFromString(featureType);
            reader.Read();
            index.rows = GetSimpleIndex(reader);

        }

        private static List<int[]> GetSimpleIndex(XmlReader reader)
        {
            var retVal = new List<int[]>();
            // Stops at the first end tag, which closes featureIndex. A featureIndex with no
            // simpleFeature gives an empty list.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    break;
                }

                XmlValueReader.CheckElementName(reader, "simpleFeature");
                var simpleIndex = XmlValueReader.ReadIntArray(reader);
                retVal.Add(simpleIndex);
            }

            return retVal;
        }

        protected override Dictionary<string, ReadTagInfo> ReadRoutines
        {
            get { return Routines; }
        }
    }
}
