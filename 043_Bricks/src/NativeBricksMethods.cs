/*
 * Declares the Cdecl factory entry points that create each native processing block. Every entry
 * takes a ref nint, which the native side fills with the new instance's handle, and a pointer to
 * that block's option struct. The managed block classes call one of these from
 * CreateNativeInstance, casting the option pointer that Initialize produced from a pinned
 * ExplicitBlock. Initialize frees that pin as soon as CreateNativeInstance returns, so the option
 * pointer stays pinned only while the call runs.
 */
using System;
using System.Runtime.InteropServices;

internal class NativeBricksMethods
{
	/// <summary>
	/// p0 is passed by reference so that the created handle comes back through it. The shown
	/// wrappers set it to zero before the call.
	/// </summary>
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVImageAbsSubtractor( ref nint p0, ElementFlag* p1 );
    
	/// <summary>
	/// The pointer type must match the struct that was marshaled into the options block, because
	/// the pointer cast in CreateNativeInstance is not checked.
	/// </summary>
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVKMeanColorExtractor( ref nint p0, ElementHolder* p1 );
    
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVContourCalculator( ref nint p0, ApproximationBinding* p1 );
    
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVContourRateCalculator( ref nint p0, MatchingBinding* p1 );
    
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVColorComparator( ref nint p0, ComparisonBinding* p1 );
    
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVBackgroundModel( ref nint p0, ShapePoint* p1 );
    
	/// <summary>
	/// Both static object detector creators take RangeMotion.
	/// </summary>
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVStaticObjectDetectorYast( ref nint p0, RangeMotion* p1 );
    
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVStaticObjectDetectorYang( ref nint p0, RangeMotion* p1 );
    
	/// <summary>
	/// CVHogSvmHumanClassifier uses this entry and casts its option pointer to TimedRegion*.
	/// CreateCVCascadeClassifier below takes the same struct type.
	/// </summary>
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVHogSvmHumanClassifier( ref nint p0, TimedRegion* p1 );
    
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVCascadeClassifier( ref nint p0, TimedRegion* p1 );
    
	/// <summary>
	/// CVDenseOpticalFlowCalculator uses this entry. ScaledValue is also the first type argument
	/// that OFC passes to Updatable.
	/// </summary>
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVDenseOpticalFlowCalculator( ref nint p0, ScaledValue* p1 );
    
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVOpticalFlowLineProcessor( ref nint p0, ElementOwner* p1 );
    
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVRectExtractor( ref nint p0, ElementShort* p1 );
    
	/// <summary>
	/// This entry and CreateCVClustererBlobs share ClustererParameters, so one struct layout serves
	/// both clusterers.
	/// </summary>
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVClustererContours( ref nint p0, ClustererParameters* p1 );
    
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVClustererBlobs( ref nint p0, ClustererParameters* p1 );
    
	/// <summary>
	/// The StereoBM and StereoSGBM creators both take ElementFloat.
	/// </summary>
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVDepthMapCalcStereoBM( ref nint p0, ElementFloat* p1 );
    
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVDepthMapCalcStereoSGBM( ref nint p0, ElementFloat* p1 );
    
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVFastNlMeansDenoisingFilter( ref nint p0, DenoisingFilterOptions* p1 );
    
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCustomDepthMapSmootherBlock( ref nint p0, RegionIndex* p1 );
    
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVContourIntersectionProcessor( ref nint p0, ElementOnly* p1 );
    
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVContourMaskProcessor( ref nint p0, NativeFloatValue* p1 );
    
	/// <summary>
	/// The affine and rotation processors share RotationTransformOptions.
	/// </summary>
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVAffineTransformProcessor( ref nint p0, RotationTransformOptions* p1 );
    
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVRotationTransformProcessor( ref nint p0, RotationTransformOptions* p1 );
    
	/// <summary>
	/// Four creators share NativeOptionValue: this one, the face variant, CreateCVCosineSimilarity
	/// and CreateCVPixelwiseFireProcessor.
	/// </summary>
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVLaplacianVarianceProcessor( ref nint p0, NativeOptionValue* p1 );
    
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVFaceLaplacianVarianceProcessor( ref nint p0, NativeOptionValue* p1 );
    
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVMosseTracker( ref nint p0, PresetBinding* p1 );
    
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVCosineSimilarity( ref nint p0, NativeOptionValue* p1 );
    
	[DllImport("Bricks.Invokators64.dll", CallingConvention = CallingConvention.Cdecl )]
	public static extern unsafe void CreateCVPixelwiseFireProcessor( ref nint p0, NativeOptionValue* p1 );
}
