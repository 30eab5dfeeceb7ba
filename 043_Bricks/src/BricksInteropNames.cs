// The names 043's interop structs and wrappers give built types: the picture (Image.cs), the pinning holder
// (PinnedObjectHandle.cs), the float picture (SampleGrid: the same XMin/YMin/Samples), and the three option structs
// under the names NativeBricksMethods gives them (the FID* structs the processors name).
global using ImageSegment = Image;
global using PinningHandle = PinnedObjectHandle;
global using FloatImage = SampleGrid;
global using RotationTransformOptions = FIDRotationTransform;
global using DenoisingFilterOptions = FIDFilter;
global using ClustererParameters = FIDClusterer;
global using NativePointer = Image;
global using SampleRange = SampleGrid;
global using ItemHolder = IndexedItemHolder;
global using ClustererOptions = FIDClusterer;
// The engine's point of two floats that Bricks.cs/ContourEntry.cs/008's PeopleCountingHelper name FloatPoint is Interop.cs's
// Vector2 (Bricks.ToContourPoints stores SafeContour's Vector2 items into a FloatPoint array; same fields, same Pack).
global using FloatPoint = Vector2;
