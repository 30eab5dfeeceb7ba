/*
 * Declares the native factory entry points of one library. Each takes a pointer to its own options
 * structure and writes the created object's handle into result. All use the cdecl convention.
 * Because the options are passed as raw pointers, the caller must give a structure that stays
 * fixed in memory for the duration of the call.
 */
using System.Runtime.InteropServices;

public class NativeBricks
{
    /// <summary>
    /// The library is loaded on the first call to any entry below, so a missing library only shows
    /// up then, as a DllNotFoundException.
    /// </summary>
    public const string LibraryName = "Bricks.Invokators32.dll";

    /// <summary>
    /// EntryPoint repeats the method name, so renaming a C# method does not change which native
    /// symbol is bound.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "CreateCVImageAbsSubtractor", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVImageAbsSubtractor(ref System.IntPtr result, FlagSlot* op);

    [DllImport(LibraryName, EntryPoint = "CreateCVContourCalculator", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVContourCalculator(ref System.IntPtr result, ApproximationRecord* op);

    [DllImport(LibraryName, EntryPoint = "CreateCVContourRateCalculator", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVContourRateCalculator(ref System.IntPtr result, MatchingRecord* op);

    [DllImport(LibraryName, EntryPoint = "CreateCVColorComparator", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVColorComparator(ref System.IntPtr result, ComparisonSlot* op);

    [DllImport(LibraryName, EntryPoint = "CreateCVBackgroundModel", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVBackgroundModel(ref System.IntPtr result, WeightedPoint* op);

    /// <summary>
    /// Both static-object detector factories take the MotionSample options type, so one options
    /// structure serves either.
    /// </summary>
    [DllImport(LibraryName, EntryPoint = "CreateCVStaticObjectDetectorYast", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVStaticObjectDetectorYast(ref System.IntPtr result, MotionSample* op);

    [DllImport(LibraryName, EntryPoint = "CreateCVStaticObjectDetectorYang", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVStaticObjectDetectorYang(ref System.IntPtr result, MotionSample* op);

    [DllImport(LibraryName, EntryPoint = "CreateCVHogSvmHumanClassifier", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVHogSvmHumanClassifier(ref System.IntPtr result, DoublePoint3* op);

    [DllImport(LibraryName, EntryPoint = "CreateCVDenseOpticalFlowCalculator", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVDenseOpticalFlowCalculator(ref System.IntPtr result, ScaledSlot* op);

    [DllImport(LibraryName, EntryPoint = "CreateCVOpticalFlowLineProcessor", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVOpticalFlowLineProcessor(ref System.IntPtr result, DoubleRef* op);

    [DllImport(LibraryName, EntryPoint = "CreateCVRectExtractor", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVRectExtractor(ref System.IntPtr result, ShortSlot* op);
}
