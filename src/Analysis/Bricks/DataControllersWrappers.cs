/*
 * Wraps native argument and result structs in SafeData subclasses. Result types expose what is
 * stored in their struct, and data types build input structs from the Target values of other
 * wrappers. Each wrapper keeps its struct in the internal Target field. Many getters dereference a
 * pointer held there and build a new wrapper on every call, so nothing is cached. Dispose runs
 * DisposeInternalData, which no class in this file overrides, so disposing any of these wrappers
 * has no effect.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using Gardalor;

namespace Analysis.Bricks
{
    /// <summary>
    /// The protected parameterless constructor lets the data classes assign Target inside their own
    /// constructor bodies.
    /// </summary>
    public class SafeData<UD> : IDisposable
    {
        internal UD Target;
        /// <summary>
        /// Empty by default; a subclass that owns resources would release them here when Dispose is
        /// called.
        /// </summary>
        protected virtual void DisposeInternalData() { }
        protected SafeData() { }
        protected SafeData(UD value) { this.Target = value; }
        public void Dispose()
        {
            DisposeInternalData();
        }
    }

    #region Results
    public class SafeImageOperationResult : SafeData<NativeImageArgs>
    {
        internal SafeImageOperationResult(NativeImageArgs target) : base(target) { }

        /// <summary>
        /// Dereferences Image on every read, so Target must still point at live data whenever this
        /// property is used.
        /// </summary>
        public unsafe SafeImage OperationResult { get { return new SafeImage((*Target.Image)); } }
    }
    public class SafeClassificationResult : SafeData<NativeContourArgs>
    {
        internal SafeClassificationResult(NativeContourArgs target) : base(target) { }

        public int ResponseCount { get { return Target.Count; } }
        /// <summary>
        /// Indexes a raw pointer, and pointer indexing does no bounds check, so index must lie
        /// between 0 and ResponseCount-1.
        /// </summary>
        public unsafe NativeRectEntry this[int index] { get { return Target.Points[index]; } }
    }
    public class SafeBackgroundResult : SafeData<BufferRef>
    {
        internal SafeBackgroundResult(BufferRef target) : base(target) { }

        public unsafe SafeImage Background { get { return new SafeImage((*Target.FirstSegment)); } }
        public unsafe SafeImage Foreground { get { return new SafeImage((*Target.LastSegment)); } }

        /// <summary>
        /// Reads and writes the Data buffer in place, so any write is visible to every wrapper that
        /// shares that buffer.
        /// </summary>
        public unsafe byte this[int index]
        {
            get { return Target.Data[index]; }

            set { Target.Data[index] = value; }
        }
        /// <summary>
        /// Copies only the Data field, so both results then share one buffer and writes through
        /// either indexer affect both.
        /// </summary>
        public unsafe void ChangeMask(SafeBackgroundResult source) { Target.Data = source.Target.Data; }
    }
    public class SafeSODResult : SafeData<FrameRecord>
    {
        internal SafeSODResult(FrameRecord target) : base(target) { }
        public int StaticObjectsCount { get { return Target.Length; } }
        /// <summary>
        /// index must be below StaticObjectsCount, because pointer indexing does no bounds check.
        /// </summary>
        public unsafe NativePairArgs this[int index] { get { return Target.Buffer[index]; } }
        public unsafe SafeMask StaticObjectsMap { get { return new SafeMask((*Target.Metadata)); } }
    }
    public class SafeOFCResult : SafeData<RegionEntry>
    {
        internal SafeOFCResult(RegionEntry target) : base(target) { }

        public unsafe SafeAbsVectorMatrix VectorMatrix { get { return new SafeAbsVectorMatrix((*Target.Data)); } }
    }
    public class SafeOFLineResult : SafeData<FloatCursor>
    {
        internal SafeOFLineResult(FloatCursor target) : base(target) { }
        public int FlowVectorSize { get { return Target.Length; } }
        /// <summary>
        /// index must be below FlowVectorSize, because pointer indexing does no bounds check.
        /// </summary>
        public unsafe float this[int index] { get { return Target.Data[index]; } }
    }
    public class SafeRectExtractorResult : SafeData<SegmentContour>
    {
        internal SafeRectExtractorResult(SegmentContour target) : base(target) { }

        public unsafe SafeImage Frame { get { return new SafeImage((*Target.Frame)); } }
    }
    public class SafeClustererResult : SafeData<ContourLink>
    {
        internal SafeClustererResult(ContourLink target) : base(target) { }
        /// <summary>
        /// The Index field is exposed as the cluster count and is the bound for the indexer below.
        /// </summary>
        public int ClusterCount { get { return Target.Index; } }
        public unsafe SafeCluster this[int index] { get { return new SafeCluster(Target.Contour[index]); } }
    }

    public class SafeDepthMapCalcResult : SafeData<NativeFloatImageArgs>
    {
        internal SafeDepthMapCalcResult(NativeFloatImageArgs target) : base(target) { }

        public unsafe SafeFloatImage FloatImage { get { return new SafeFloatImage((*Target.FloatImage)); } }
    }

    public class SafeFilterResult : SafeData<SegmentId>
    {
        internal SafeFilterResult(SegmentId target) : base(target) { }

        public unsafe SafeImage Frame { get { return new SafeImage((*Target.Frame)); } }
    }
    public class SafeFloatImageUpdaterResult : SafeData<EdgeRef>
    {
        internal SafeFloatImageUpdaterResult(EdgeRef target) : base(target) { }

        public unsafe SafeFloatImage Map { get { return new SafeFloatImage((*Target.Map)); } }
    }

    public class SafeContourIntersectionProcessorResult : SafeData<IdCount>
    {
        internal SafeContourIntersectionProcessorResult(IdCount target) : base(target) { }

        /// <summary>
        /// Exposes the struct's Count field as the intersection type.
        /// </summary>
        public int IntersectionType { get { return Target.Count; } }
    }
    public class SafeContourMaskProcessorResult : SafeData<CursorOwner>
    {
        internal SafeContourMaskProcessorResult(CursorOwner target) : base(target) { }

        public unsafe SafeMask BinaryMask { get { return new SafeMask((*Target.Mask)); } }
    }
    public class SafeTransformResult : SafeData<ContourSegment>
    {
        internal SafeTransformResult(ContourSegment target) : base(target) { }

        public unsafe SafeImage WarpedSafeImage { get { return new SafeImage((*Target.Segment)); } }
    }

    public class SafeMosseTrackerResult : SafeData<FlaggedSegment>
    {
        internal SafeMosseTrackerResult(FlaggedSegment target) : base(target) { }

        /// <summary>
        /// Bbox and IsTracking read fields of the struct directly and dereference no pointer.
        /// </summary>
        public NativePairArgs Bbox { get { return Target.Marker; } }

        public bool IsTracking { get { return Target.IsActive; } }
    }
    public class SafeKMeanResult : SafeData<IndexedEntry>
    {
        internal SafeKMeanResult(IndexedEntry target) : base(target) { }
        public int ColorCount { get { return Target.Count; } }
        public unsafe SafeClusterColor this[int index] { get { _ = Target.Colors[index]; return new SafeClusterColor(Target.Colors[index]); } }
    }
    #endregion

    #region Data
    public class SafeClassificationData : SafeData<ElementFlagged>
    {
        /// <summary>
        /// fullArea is stored unchanged, and IsFullImageWorkArea is true only when it is exactly 1,
        /// so pass 0 or 1.
        /// </summary>
        public SafeClassificationData(SafeImage frame, byte fullArea, SafeRectArray workArea) { Target = new ElementFlagged { Frame = frame.Target, Flag = fullArea, Label = workArea.Target }; }
        public SafeImage Frame { get { return new SafeImage(Target.Frame); } }
        public bool IsFullImageWorkArea { get { return Target.Flag == 1; } }
        public SafeRectArray WorkArea { get { return new SafeRectArray(Target.Label); } }
    }
    public class SafeBackgroundData : SafeData<NativeUpdateArgs>
    {
        /// <summary>
        /// frameIsBackground is stored unchanged, and FrameIsBackground is true only for exactly 1;
        /// any other value reads as false.
        /// </summary>
        public SafeBackgroundData(SafeImage image, byte frameIsBackground) { Target = new NativeUpdateArgs { Frame = image.Target, Flag = frameIsBackground }; }
        public SafeImage Image { get { return new SafeImage(Target.Frame); } }
        public bool FrameIsBackground { get { return Target.Flag == 1; } }
    }
    public class SafeSODData : SafeData<SegmentSpan>
    {
        /// <summary>
        /// Both background results are copied by value into Start and End. The getters wrap copies
        /// of those structs, so calling ChangeMask on a returned wrapper changes only that wrapper
        /// and not the data stored here.
        /// </summary>
        public SafeSODData(SafeImage frame, SafeBackgroundResult fastBackground, SafeBackgroundResult slowBackground) { Target = new SegmentSpan { Frame = frame.Target, Start = fastBackground.Target, End = slowBackground.Target }; }
        public SafeImage Frame { get { return new SafeImage(Target.Frame); } }
        public SafeBackgroundResult FastBackground { get { return new SafeBackgroundResult(Target.Start); } }
        public SafeBackgroundResult SlowBackground { get { return new SafeBackgroundResult(Target.End); } }
    }
    public class SafeOFCData : SafeData<OwnerSegment>
    {
        public SafeOFCData(SafeImage frame) { Target = new OwnerSegment { Frame = frame.Target }; }

        public SafeImage Frame { get { return new SafeImage(Target.Frame); } }
    }
    public class SafeOFLineData : SafeData<NodeRanking>
    {
        /// <summary>
        /// The struct from fullFlow is embedded, so any pointer inside it must stay valid while
        /// this input is in use. valueCount goes into Count.
        /// </summary>
        public SafeOFLineData(SafeOFCResult fullFlow, Vector2 point1, Vector2 point2, int valueCount) { Target = new NodeRanking { Ranking = fullFlow.Target, Min = point1, Max = point2, Count = valueCount }; }
        public SafeOFCResult FullFlow { get { return new SafeOFCResult(Target.Ranking); } }
        public Vector2 Point1 { get { return Target.Min; } }
        public Vector2 Point2 { get { return Target.Max; } }
        public int ValuesCount { get { return Target.Count; } }
    }
    public class SafeRectExtractorData : SafeData<ColouredSpan>
    {
        /// <summary>
        /// rectCenter, rectSize and angleDegrees are stored in Colour, Offset and Weight, and the
        /// getters read them back from those fields.
        /// </summary>
        public SafeRectExtractorData(SafeImage frame, ShortPoint rectCenter, ShortPair rectSize, double angleDegrees) { Target = new ColouredSpan { Frame = frame.Target, Colour = rectCenter, Offset = rectSize, Weight = angleDegrees }; }
        public SafeImage Frame { get { return new SafeImage(Target.Frame); } }
        public ShortPoint RectCenter { get { return Target.Colour; } }
        public ShortPair RectSize { get { return Target.Offset; } }
        public double AngleDegrees { get { return Target.Weight; } }
    }
    public class SafeClustererData : SafeData<NodeSegmentOnly>
    {
        public SafeClustererData(SafeImage frame) { Target = new NodeSegmentOnly { Frame = frame.Target }; }
        public SafeImage Frame { get { return new SafeImage(Target.Frame); } }
    }
    public class SafeDepthMapCalcData : SafeData<NativeProcessArgs>
    {
        /// <summary>
        /// The left frame goes into SourceImage and the right frame into TargetImage.
        /// </summary>
        public SafeDepthMapCalcData(SafeImage frameLeft, SafeImage frameRight) { Target = new NativeProcessArgs { SourceImage = frameLeft.Target, TargetImage = frameRight.Target }; }
        public SafeImage FrameLeft { get { return new SafeImage(Target.SourceImage); } }
        public SafeImage FrameRight { get { return new SafeImage(Target.TargetImage); } }
    }

    public class SafeFilterData : SafeData<NodeSegmentLink>
    {
        public SafeFilterData(SafeImage frame) { Target = new NodeSegmentLink { Frame = frame.Target }; }
        public SafeImage Frame { get { return new SafeImage(Target.Frame); } }
    }
    public class SafeFloatImageUpdaterData : SafeData<TrackingEntry>
    {
        /// <summary>
        /// The map's struct is stored in Map, and DepthMap reads it back from there.
        /// </summary>
        public SafeFloatImageUpdaterData(SafeFloatImage map) { Target = new TrackingEntry { Map = map.Target }; }
        public SafeFloatImage DepthMap { get { return new SafeFloatImage(Target.Map); } }
    }

    public class SafeContourIntersectionProcessorData : SafeData<EdgeVertices>
    {
        /// <summary>
        /// contour1 is stored in Start and contour2 in End, and Contour1 and Contour2 read them
        /// back from those fields.
        /// </summary>
        public SafeContourIntersectionProcessorData(SafeContour contour1, SafeContour contour2) { Target = new EdgeVertices { Start = contour1.Target, End = contour2.Target }; }
        public SafeContour Contour1 { get { return new SafeContour(Target.Start); } }
        public SafeContour Contour2 { get { return new SafeContour(Target.End); } }
    }
    public class SafeContourMaskProcessorData : SafeData<MaskRecordHeader>
    {
        /// <summary>
        /// The width goes into Rows and the height into Height. The frame is stored but has no
        /// getter.
        /// </summary>
        public SafeContourMaskProcessorData(SafeImage frame, int maskWidth, int maskHeight) { Target = new MaskRecordHeader { Frame = frame.Target, Rows = maskWidth, Height = maskHeight }; }
        public int MaskWidth { get { return Target.Rows; } }
        public int MaskHeight { get { return Target.Height; } }
    }
    public class SafeAffineTransformData : SafeData<NativePointArgs>
    {
        /// <summary>
        /// Embeds the frame and the source and destination point arrays as given. The class exposes
        /// no getters.
        /// </summary>
        public SafeAffineTransformData(SafeImage frame, SafePointArray srcPoints, SafePointArray dstPoints) {
            Target = new NativePointArgs 
            { 
                Frame = frame.Target, 
                FirstPoints = srcPoints.Target, 
                SecondPoints = dstPoints.Target 
            }; 
        }
    }
    public class SafeRotationTransformData : SafeData<NativeRangeArgs>
    {
        /// <summary>
        /// angle goes into MinValue and scale into MaxValue.
        /// </summary>
        public SafeRotationTransformData(SafeImage frame, double angle, double scale) { 
            Target = new NativeRangeArgs 
            { 
                Frame = frame.Target, 
                MinValue = angle, 
                MaxValue = scale 
            };
        }
    }
    public class SafeMosseTrackerData : SafeData<RegionSegmentMarker>
    {
        /// <summary>
        /// The frame's struct and bbox are stored as given, with bbox placed in the Marker field.
        /// </summary>
        public SafeMosseTrackerData(SafeImage frame, NativePairArgs bbox) { Target = new RegionSegmentMarker { Frame = frame.Target, Marker = bbox }; }
    }
    public class SafeKMeanData : SafeData<SizedEntry>
    {
        /// <summary>
        /// Embeds the frame and point array structs as given, with the array placed in Buffer.
        /// </summary>
        public SafeKMeanData(SafeImage frame, SafePointArray array) { Target = new SizedEntry { Frame = frame.Target, Buffer = array.Target }; }
    }
    #endregion
}
