// The names the optical flow analyzer gives 043's interop structs (the options, input and output of the rotated
// rectangle extractor, the dense optical flow calculator and the flow line processor, and the normalized point).
global using WinPoint = Vector2;
global using LineData = ShortPair;
global using RectExtractorOptions = ElementShort;
global using RectExtractorInput = ColouredSpan;
global using RectExtractorOutput = SegmentContour;
global using OpticalFlowOptions = ScaledValue;
global using OpticalFlowInput = OwnerSegment;
global using OpticalFlowOutput = RegionEntry;
global using LineProcessorOptions = ElementOwner;
global using LineProcessorInput = NodeRanking;
global using LineProcessorOutput = FloatCursor;
