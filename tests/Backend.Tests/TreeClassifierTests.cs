using System.IO;
using System.Text;
using System.Xml;
using Gardalor.Analysis.Classifier;
using Xunit;

namespace Backend.Tests
{
    public class TreeClassifierTests
    {
        // The class is named as ClassTable names its kinds (the enum name of the kind).
        private static readonly string Cascade =
            "<cascade><width>24</width><height>48</height>" +
            "<stage><strongClassifier><threshold>0.25</threshold>" +
            "<weakClassifier><featureIndex><featureType>AND</featureType><simpleFeature>1 2 3 4</simpleFeature>" +
            "<simpleFeature>5 6 7 8</simpleFeature></featureIndex><weight>0.75</weight></weakClassifier>" +
            "</strongClassifier>" +
            "<stage><objectInfo><objectType>" + ClassTable.ClassNames[1] + "</objectType><subclass>0</subclass></objectInfo></stage>" +
            "</stage></cascade>";

        private static ClassifierTree Read(string xml)
        {
            // As TreeClassifierDetector reads a cascade file.
            var reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { IgnoreWhitespace = true });
            var tree = new ClassifierTree();
            new TreeClassifierXmlReader().ReadFromXml(reader, tree);
            return tree;
        }

        private static string Write(ClassifierTree tree)
        {
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                new ClassifierXmlWriter(writer).WriteCascade(tree);
            return text.ToString();
        }

        // A cascade written by the writer is read back by the detector's reader as the same cascade: window size,
        // the stage's strong classifier (threshold, the weak classifier's operator, features and weight) and the leaf's class.
        [Fact]
        public void WrittenCascadeReadsBackAsTheDetectorReadsIt()
        {
            var tree = Read(Cascade);
            string written = Write(tree);

            Assert.Equal(Cascade, written);
            var again = Read(written);
            Assert.Equal(24, again.ObjectId);
            Assert.Equal(48, again.ClusterId);
            Assert.Equal(written, Write(again));
        }
    }
}
