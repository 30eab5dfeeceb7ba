/*
 * Holds a root ClassifierNode plus a detection window size. Constructors build the root in one of
 * four ways: from a ClusterObject payload, by copying another tree, from a single cascade, or by
 * grouping one subtree per cascade under a frame node. GetObjects calls Update once and then runs
 * Classify at every window position at scale 1. It turns each hit into an object through
 * ClassTable.InvokeFactory. ToInitialInfo and Fill pass the window size and a ClassifierNode built
 * from the root back and forth through ClusterObject.
 */
using System.Collections.Generic;

/// <summary>
/// A tree of cascade classifiers whose window size travels as ObjectId (width) and ClusterId
/// (height) of ClusterObject. Until Fill runs, the root is null and the window size is -1, so
/// Classify, GetObjects, GetLevels, CheckLevels and Update must not be called.
/// </summary>
public class ClassifierTree : Gardalor.IFillable<ClusterObject>, IClusterClassifier
{
    private ClassifierNode _root;
    public int GetOriginX() { return _windowWidth; }
    public int GetOriginY() { return _windowHeight; }
    private int _windowWidth = -1;
    private int _windowHeight = -1;
    public bool IsFilled { get { return _root != null; } }
    public int ObjectId { get { return _windowWidth; } }
    public int ClusterId { get { return _windowHeight; } }

    public ClassifierTree() { }
    public ClassifierTree(ClusterObject initialInfo) { Fill(initialInfo); }
    public ClassifierTree(ClassifierTree other)
    {
        _windowWidth = other._windowWidth;
        _windowHeight = other._windowHeight;
        // A null root stays null, so a copy of an unfilled tree is also unfilled.
        _root = (other._root == null) ? null : new ClassifierNode(other._root);
    }
    /// <summary>
    /// Fill builds the root from an empty node payload carrying the cascade's window size, and the
    /// cascade and its label are added to that root afterwards.
    /// </summary>
    public ClassifierTree(CascadeClassifier cascade, int label)
    {
        _windowWidth = -1; _windowHeight = -1;
        ClusterObject info = new ClusterObject()
        {
            Payload = new ClassifierNode(),
            ObjectId = cascade.ObjectId,
            ClusterId = cascade.ClusterId,
        };
        Fill(info);
        _root.AddClassifier(cascade, label);
    }
    /// <summary>
    /// The window size comes from cascades[0] only, so an empty list throws, and labels must be at
    /// least as long as cascades. Each cascade gets its own single-cascade tree, and that tree's
    /// root becomes a child of a frame node with no background.
    /// </summary>
    public ClassifierTree(IList<CascadeClassifier> cascades, IList<int> labels)
    {
        _windowWidth = -1; _windowHeight = -1;
        int count = cascades.Count;
        List<ClassifierNode> nodes = new List<ClassifierNode>(count);
        _windowWidth = cascades[0].ObjectId;
        _windowHeight = cascades[0].ClusterId;
        for (int index = 0; index < count; index++)
        {
            ClassifierTree tree = new ClassifierTree(cascades[index], labels[index]);
            nodes.Add(tree._root);
        }
        ClassifiedFrame frame = new ClassifiedFrame()
        { Background = null, Objects = nodes };
        _root = new ClassifierNode(frame);
    }
    public ClassifierTree(IList<CascadeClassifier> cascades, IList<int> labels, IList<Classifier2> backgrounds)
    {
        _windowWidth = -1; _windowHeight = -1;
        int count = cascades.Count;
        List<ClassifierNode> nodes = new List<ClassifierNode>(count);
        _windowWidth = cascades[0].ObjectId;
        _windowHeight = cascades[0].ClusterId;
        for (int index = 0; index < count; index++)
        {
            // Takes the first child of the single-cascade tree's root and wraps it in a frame node
            // that carries this cascade's background.
            ClassifierNode leaf = new ClassifierTree(cascades[index], labels[index])._root.Children[0];
            List<ClassifierNode> leaves = new List<ClassifierNode>() { leaf };
            ClassifierNode node = new ClassifierNode(new ClassifiedFrame()
            {
                Background = backgrounds[index],
                Objects = leaves
            });
            nodes.Add(node);
        }
        ClassifiedFrame frame = new ClassifiedFrame()
        {
            Objects = nodes
        };
        _root = new ClassifierNode(frame);
    }
    /// <summary>
    /// Does nothing on an unfilled tree, unlike the other members that touch the root.
    /// </summary>
    public void SetThreshold(double threshold) { if (_root != null) { _root.StagePrune(threshold); } }
    /// <summary>
    /// Confidence starts at 0 because Find accumulates into it by reference; GetObjects treats a
    /// return of -1 as no detection.
    /// </summary>
    public int Classify(IFrameProcessor image, int x, int y, double scale, out double confidence, List<LayerStack> layers)
    { confidence = 0d; return _root.Find(image, x, y, scale, ref confidence, layers); }
    public List<DetectedObjectBase> GetObjects(IFrameProcessor image, int width, int height)
    {
        Update(image);
        List<DetectedObjectBase> objects = new List<DetectedObjectBase>();
        // Window positions run from 0 to size minus window inclusive, so a width of 100 with a
        // window width of 24 gives x from 0 to 76, which is 77 positions. An image smaller than
        // the window gives no iterations.
        for (int y = 0; y < height - _windowHeight + 1; y++)
        {
            for (int x = 0; x < width - _windowWidth + 1; x++)
            {
                double confidence;
                // A fresh list for each position lets every detected object keep its own layers.
                List<LayerStack> layers = new List<LayerStack>();
                int classId = Classify(image, x, y, 1d, out confidence, layers);
                if (classId != -1)
                {
                    DetectedObjectBase detected = ClassTable.InvokeFactory(x, y, _windowWidth, _windowHeight, 1d, classId, confidence);
                    detected.layers = layers;
                    objects.Add(detected);
                }
            }
        }
        return objects;
    }
    public List<int> GetLevels() { return _root.CollectLeafLabels(); }
    /// <summary>
    /// Starts from the scale of the first level and keeps the smallest ClassTable.GetScale value;
    /// an empty level list returns 0.
    /// </summary>
    public double GetMinHeight()
    {
        double minHeight = 0d;
        List<int> levels = GetLevels();
        if ((levels != null) && (levels.Count > 0))
        {
            minHeight = ClassTable.GetScale(levels[0]);
        }
        foreach (int level in levels)
        {
            double height = ClassTable.GetScale(level);
            if (height < minHeight) { minHeight = height; }
        }
        return minHeight;
    }
    /// <summary>
    /// Returns whatever TryDelete on the root reports for the given levels.
    /// </summary>
    public bool CheckLevels(List<int> levels) { return _root.TryDelete(levels); }
    public void Update(IFrameProcessor image) { _root.UpdateRectPos(image); }
    public ClusterObject ToInitialInfo()
    {
        return new ClusterObject()
        {
            ObjectId = _windowWidth,
            ClusterId = _windowHeight,
            Payload = new ClassifierNode(_root)
        };
    }
    /// <summary>
    /// The payload is passed to the ClassifierNode constructor rather than stored as the root
    /// itself.
    /// </summary>
    public void Fill(ClusterObject initialInfo)
    {
        _windowWidth = initialInfo.ObjectId;
        _windowHeight = initialInfo.ClusterId;
        _root = new ClassifierNode(initialInfo.Payload);
    }
}
