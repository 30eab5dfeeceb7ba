/*
 * Serialises a classifier tree to XML through a caller-supplied XmlWriter. WriteCascade writes the
 * root element and two sizes, then WriteStage recurses through the node tree. Each node emits its
 * strong classifier, then its child stages, or at a leaf its object class as read from ClassTable.
 * Strong classifiers expand into weak classifiers and feature indices, in the element order that
 * StrongClassifierXmlReader reads back positionally. All numbers use the invariant culture, so the
 * text does not depend on the current thread culture.
 */
using System.Globalization;
using System.Xml;

// ReSharper disable CheckNamespace
public class ClassifierXmlWriter
{
    public void WriteCascade(ClassifierTree cascade)
    {
        var cascadeFilterParams = cascade.ToInitialInfo();
        _writer.WriteStartElement("cascade");
        _writer.WriteStartElement("width");
        // The "width" element carries ObjectId and the "height" element carries ClusterId from the
        // initial info.
        _writer.WriteString(cascadeFilterParams.ObjectId.ToString(CultureInfo.InvariantCulture));
        _writer.WriteEndElement();
        _writer.WriteStartElement("height");
        _writer.WriteString(cascadeFilterParams.ClusterId.ToString(CultureInfo.InvariantCulture));
        _writer.WriteEndElement();
        WriteStage(cascadeFilterParams.Payload);
        _writer.WriteEndElement();
    }

    public void WriteStage(ClassifierNode stage)
    {
        var lastStageIndex = stage.GetInitialInfo();
        _writer.WriteStartElement("stage");
        // A node without a strong classifier gets no strongClassifier element.
        if(lastStageIndex.Background != null)
        {
            WriteStrongClassifier(lastStageIndex.Background);
        }

        // A non-null but empty Children list writes a stage with no child stages and no
        // objectInfo. Only a null list marks a leaf.
        if(stage.Children != null)
        {
            foreach (var stageInfo in stage.Children)
            {
                WriteStage(stageInfo);
            }
        }
        else
        {
            // ObjectCount is used as a ClassTable index here, so it must be a registered index for
            // GetClassName and GetSubclass to succeed.
            WriteObjectInfo(lastStageIndex.ObjectCount);
        }
        _writer.WriteEndElement();
    }

    public void WriteStrongClassifier(Classifier2 classifier)
    {
        _writer.WriteStartElement("strongClassifier");
        _writer.WriteStartElement("threshold");
        _writer.WriteString(classifier.Threshold.ToString(CultureInfo.InvariantCulture));
        _writer.WriteEndElement();
        // Features[i] is paired with weights[i], so weights must hold at least Features.Count
        // values.
        for (int i = 0; i < classifier.Features.Count; i++)
        {
            _writer.WriteStartElement("weakClassifier");
            var featureIndex = classifier.Features[i];
            // featureIndex must come before weight, because the reader checks the two elements in
            // that order.
            WriteFeatureIndex(featureIndex);
            _writer.WriteStartElement("weight");
            _writer.WriteString(classifier.weights[i].ToString(CultureInfo.InvariantCulture));
            _writer.WriteEndElement();
            _writer.WriteEndElement();
        }

        _writer.WriteEndElement();
    }

    public void WriteFeatureIndex(LayerStack featureIndex)
    {
        _writer.WriteStartElement("featureIndex");
        _writer.WriteStartElement("featureType");
        var indexType = ClassifierXmlNames.OperatorToString(featureIndex.level);
        _writer.WriteString(indexType);
        _writer.WriteEndElement();
        // Each row becomes one simpleFeature element, in list order.
        WriteSimpleFeatures(featureIndex.rows);
        _writer.WriteEndElement();
    }

    private void WriteSimpleFeatures(System.Collections.Generic.List<int []> features)
    {
        foreach (var simpleIndex in features)
        {
            _writer.WriteStartElement("simpleFeature");
            _writer.WriteString(Gardalor.ParserXml.XmlValueReader.FormatIntArray(simpleIndex));
            _writer.WriteEndElement();
        }
    }

    public void WriteObjectInfo(int classIndex)
    {
        // No realHeight element is written, so the scale is not saved. On reading, RegisterClass
        // ignores scale anyway for any kind/subclass pair that is already registered.
        var classType = ClassTable.GetClassName(classIndex);
        var subclassIndex = ClassTable.GetSubclass(classIndex);
        _writer.WriteStartElement("objectInfo");
        _writer.WriteStartElement("objectType");
        _writer.WriteString(classType);
        _writer.WriteEndElement();

        _writer.WriteStartElement("subclass");
        _writer.WriteString(subclassIndex.ToString(CultureInfo.InvariantCulture));
        _writer.WriteEndElement();
        _writer.WriteEndElement();
    }

    /// <summary>
    /// Supplied by the caller. This class never closes or flushes it.
    /// </summary>
    private readonly System.Xml.XmlWriter _writer;
    public ClassifierXmlWriter(System.Xml.XmlWriter writer)
    {
        _writer = writer;
    }
}
// ReSharper restore CheckNamespace
