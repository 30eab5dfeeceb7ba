/// <summary>
/// Declares the contracts and plain data holders for an analysis pipeline: indexing objects by
/// channel, extracting and clustering image regions, scoring motion, and processing frames against
/// an ordered list of tracked objects. Interfaces carry no state and impose no call order of their
/// own, and the structs only hold fields, so all behaviour comes from whatever implements them.
/// </summary>
public interface IIndexBuilder
{
    void PushObject(IndexKey abstractIndex, System.Guid objectGuid, System.DateTime timeStamp, System.Guid channelId);
    /// <summary>
    /// All four parameters are ref, so an implementation can overwrite the caller's variables,
    /// including replacing the list reference itself; the bool result is the only success signal
    /// the signature gives.
    /// </summary>
    bool TryGetIndexes(ref System.Collections.Generic.List<int> quickIndexes, ref System.Guid objectGuid, ref System.DateTime timeStamp, ref System.Guid channelId);
}
public interface IRegionExtractorFactory
{
    IRegionExtractor Create(string name, int index);
}
public interface IMotionEvaluator
{
    double Evaluate(TrackedObject trackedObject, ObjectFeatures features);
    /// <summary>
    /// Features is passed by ref, so an implementation may replace the caller's copy while
    /// advancing the object.
    /// </summary>
    bool Advance(TrackKind kind, TrackedObject trackedObject, ref ObjectFeatures features, bool update);
    /// <summary>
    /// The language requires an implementation to assign all three out values before returning.
    /// </summary>
    void Decompose(out double first, out double second, out double third);
}
/// <summary>
/// Any method with this exact parameter list and return type can be supplied where a ClusterObjects
/// is expected.
/// </summary>
public delegate System.Collections.Generic.List<ClusterResult> ClusterObjects(
    int objix,
    Gardalor.ImageData image,
    Gardalor.Analysis.MotionMap clsObjectMap,
    Topology topology,
    int maxClusters,
    Gardalor.Analysis.BackgroundImage backgroundImage);
public interface IRegionExtractor
{
    byte[] Extract(Gardalor.ImageData image, System.Drawing.Rectangle bounds, System.Drawing.Point[] polygon);
}
public struct MotionRegion
{
    public Gardalor.Analysis.MotionMap Map;
    public int X;
    public int Y;
    public System.Drawing.Rectangle Bounds;
}
public interface IFrameProcessor
{
    void Process(
        byte[] frame,
        int width,
        int height,
        int stride,
        ITrackList tracks,
        System.Drawing.Rectangle area);
    double Measure(int x, int y, TrackedObject trackedObject);
    bool Matches(byte[] data, TrackedObject trackedObject);
    void Reset(TrackedObject trackedObject);
}
public struct ScoredItem
{
    public TrackedObject Item;
    public double Score;
}
public struct TrackRecord
{
    public TrackGroup Group;
    public int Count;
    public TrackKind Kind;
    public System.Collections.Generic.List<TrackEvent> Events;
}
/// <summary>
/// With no access modifier this struct is internal; its fields mirror the four values TryGetIndexes
/// returns.
/// </summary>
struct IndexRecord
{
    /// <summary>
    /// List is a reference type, so copying an IndexRecord shares the same list rather than
    /// duplicating it.
    /// </summary>
    public System.Collections.Generic.List<int> QuickIndexes;
    public System.Guid ObjectGuid;
    public System.DateTime TimeStamp;
    public System.Guid ChannelId;
}
public interface IAnalysisHost
{
    ITrackList GetTracker();
    IFrameProcessor GetProcessor();
}
public struct FeatureSet
{
    /// <summary>
    /// Both arrays are shared, not duplicated, when a FeatureSet is copied.
    /// </summary>
    public double[] Samples;
    public double[] Weights;
    public int Width;
    public int Height;
}
public interface ITrackList
{
    void Swap(int first, int second);
    void Insert(TrackedObject item, int index);
    void Add(TrackedObject item);
    void Remove(TrackedObject item);
    void Replace(TrackedObject oldItem, TrackedObject newItem, int index);
    void Merge(TrackedObject target, TrackedObject source);
    TrackedObject Dequeue();
    int Count();
    TrackedObject At(int index);
    void Enqueue(TrackedObject item);
    bool Contains(TrackedObject item);
    bool Intersects(TrackedObject item, System.Drawing.Rectangle area);
}
public interface IColorMatcher
{
    void SetColor(byte red, byte green, byte blue);
    bool Matches(byte red, byte green, byte blue);
}
interface IIndexManager
{
    /// <summary>
    /// Builders are looked up by a channel Guid, the same key Destroy takes.
    /// </summary>
    IIndexBuilder GetIndexBuilder(System.Guid channelID);
    IIndexatingSearcher GetIndexSearcher();
    void SaveStructures();
    void Destroy(System.Guid channelID);
}
public struct ObjectSlot
{
    public int Start;
    public int Length;
    public TrackEvent Entries;
}
