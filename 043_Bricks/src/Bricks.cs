/*
 * Connects managed code to the native vision library. NativeVisionMethods declares its Cdecl
 * factories, and each one writes a new object handle into a ref IntPtr from an options struct
 * passed by pointer. StructMarshal packs a struct into a MarshaledData block with a 4-byte int
 * type tag right after the struct's bytes, and checks size and tag when reading it back.
 * PinnedBuffer keeps a managed object at a fixed address so its pointer can sit in native structs
 * until it is disposed. ImageConverter copies pixels between ImageData and SafeImage, scales
 * normalized float coordinates to pixel shorts, and converts rectangles and contours.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;

/// <summary>
/// Factory entry points of the native library, all Cdecl. Each takes a ref IntPtr that receives the
/// created object's handle and a pointer to an options struct, which must stay at its address for
/// the whole call. Some factories share an options type: both static-object detectors take
/// StaticObjectDetectorOptions, both classifiers take ClassifierConfig, and several processors take
/// ProcessorOptions.
/// </summary>
internal class NativeVisionMethods
{
    // CVAbsSubtractor
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVImageAbsSubtractor", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVImageAbsSubtractor(ref IntPtr result, AbsSubtractorOptions* @base);
    //CVKMeanColorExtractor
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVKMeanColorExtractor", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVKMeanColorExtractor(ref IntPtr result, KMeanColorOptions* @base);
    //CVContourCalculator
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVContourCalculator", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVContourCalculator(ref IntPtr result, ContourCalculatorOptions* conutr);
    //CVContourRateCalculator
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVContourRateCalculator", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVContourRateCalculator(ref IntPtr result, ContourRateOptions* @base);
    //CVColorComparator
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVColorComparator", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVColorComparator(ref IntPtr result, ColorComparatorOptions* @base);
    //CVBackgroundModel
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVBackgroundModel", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVBackgroundModel(ref IntPtr result, BackgroundModelOptions* @base);
    // StaticObjDetector
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVStaticObjectDetectorYast", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVStaticObjectDetectorYast(ref IntPtr result, StaticObjectDetectorOptions* @base);
    // StaticObjDetector
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVStaticObjectDetectorYang", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVStaticObjectDetectorYang(ref IntPtr result, StaticObjectDetectorOptions* @base);
    // HogSvmHumanClassifier
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVHogSvmHumanClassifier", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVHogSvmHumanClassifier(ref IntPtr result, ClassifierConfig* @base);
    // CascadeClassifier
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVCascadeClassifier", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVCascadeClassifier(ref IntPtr result, ClassifierConfig* @base);
    // DenseOpticalFlowCalculator
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVDenseOpticalFlowCalculator", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVDenseOpticalFlowCalculator(ref IntPtr result, OpticalFlowOptions* @base);
    //CVOpticalFlowLineProcessor
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVOpticalFlowLineProcessor", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVOpticalFlowLineProcessor(ref IntPtr result, OpticalFlowLineOptions* utilizer);
    //CVRectExtractor
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVRectExtractor", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVRectExtractor(ref IntPtr result, RectExtractorOptions* utilizer);
    //CVClustererContours
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVClustererContours", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVClustererContours(ref IntPtr result, ClustererOptions* utilizer);
    // CVClustererBlobs
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVClustererBlobs", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVClustererBlobs(ref IntPtr result, ClustererOptions* utilizer);
    // CVDepthMapCalcStereoBM
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVDepthMapCalcStereoBM", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVDepthMapCalcStereoBM(ref IntPtr result, DepthMapOptions* utilizer);
    // CVDepthMapCalcStereoSGBM
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVDepthMapCalcStereoSGBM", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVDepthMapCalcStereoSGBM(ref IntPtr result, DepthMapOptions* utilizer);
    //CVFastNlMeansDenoisingFilter
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVFastNlMeansDenoisingFilter", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVFastNlMeansDenoisingFilter(ref IntPtr result, DenoisingOptions* utilizer);
    // CustomDepthMapSmootherBlock 
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCustomDepthMapSmootherBlock", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCustomDepthMapSmootherBlock(ref IntPtr result, DepthSmootherOptions* utilizer);
    //CVContourIntersectionProcessor
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVContourIntersectionProcessor", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVContourIntersectionProcessor(ref IntPtr result, ContourIntersectionOptions* utilizer);
    //CVContourMaskProcessor
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVContourMaskProcessor", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVContourMaskProcessor(ref IntPtr result, ContourMaskOptions* @base);
    //CVAffineTransformProcessor
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVAffineTransformProcessor", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVAffineTransformProcessor(ref IntPtr result, TransformOptions* @base);
    //CVRotationTransformProcessor
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVRotationTransformProcessor", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVRotationTransformProcessor(ref IntPtr result, TransformOptions* @base);
    //CVLaplacianVarianceProcessor
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVLaplacianVarianceProcessor", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVLaplacianVarianceProcessor(ref IntPtr result, ProcessorOptions* @base);
    //CVFaceLaplacianVarianceProcessor
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVFaceLaplacianVarianceProcessor", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVFaceLaplacianVarianceProcessor(ref IntPtr result, ProcessorOptions* @base);
    //CVMosseTracker
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVMosseTracker", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVMosseTracker(ref IntPtr result, TrackerOptions* @base);
    //CVCosineSimilarity
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVCosineSimilarity", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVCosineSimilarity(ref IntPtr result, ProcessorOptions* @base);
    //CVPixelwiseFireProcessor
    [DllImport("Bricks.Invokators32.dll", EntryPoint = "CreateCVPixelwiseFireProcessor", CallingConvention = CallingConvention.Cdecl)]
    public unsafe static extern void CreateCVPixelwiseFireProcessor(ref IntPtr result, ProcessorOptions* @base);
}

/// <summary>
/// Thrown by StructMarshal when a size check or a type-tag check on MarshaledData fails, and when a
/// struct is too large to pack.
/// </summary>
public class MarshalingException : Exception
{
    /// <summary>
    /// The message is prefixed, so a caller sees for example "Analysis System data marshaling
    /// error: data type mismatch".
    /// </summary>
    public MarshalingException(string message)
        : base("Analysis System data marshaling error: " + message)
    {
    }
}

/// <summary>
/// Stores a struct's marshaled bytes in the inline DataBlock of a MarshaledData, followed by a
/// 4-byte int tag. Size records the struct's marshaled size, which is also the byte offset of the
/// tag.
/// </summary>
public static class StructMarshal
{
    /// <summary>
    /// Reads the tag as an int directly at DataBlock plus the given byte offset. Callers pass the
    /// marshaled struct size, which is where PackValue wrote the tag.
    /// </summary>
    static unsafe int ExtractTypeFromMarshalledData(MarshaledData marshaled, int guard_int_offs)
    {
        return *(int*)(&(marshaled.DataBlock) + guard_int_offs);
    }

    /// <summary>
    /// Example: a struct that marshals to 12 bytes, packed with type 7, gives Size 12. Its bytes
    /// sit at DataBlock offsets 0 to 11 and the int 7 at offsets 12 to 15.
    /// </summary>
    public static MarshaledData PackValue<TMarshaledData>(TMarshaledData data, int type)
        where TMarshaledData : struct
    {
        int data_structure_size = Marshal.SizeOf(typeof(TMarshaledData));
        // Sizes up to 120 pass, so with the tag the block may hold up to 124 bytes. A larger
        // struct throws before anything is written.
        if (data_structure_size > 120)
            throw new MarshalingException("marshaling data size exceeds max allowed DT");

        MarshaledData marshaled = new MarshaledData();
        marshaled.Size = data_structure_size;

        unsafe {
            // DataBlock is the first byte of the inline storage, and its address is the base for
            // both the struct and the tag.
            byte* block_address_bytes = &marshaled.DataBlock;
            IntPtr block_add_memptr = (IntPtr)block_address_bytes;

            // The struct is laid out by Marshal's rules, which is why Marshal.SizeOf, not sizeof,
            // gives the tag's offset.
            Marshal.StructureToPtr(data, block_add_memptr, true);

            // BitConverter produces bytes in machine byte order, the same order in which
            // ExtractTypeFromMarshalledData and UnpackValue read the int back.
            Byte[] guard_int_as_bytes = BitConverter.GetBytes(type);
            block_add_memptr = (IntPtr)(block_address_bytes + data_structure_size);
            Marshal.Copy(guard_int_as_bytes, 0, block_add_memptr, guard_int_as_bytes.Length);
            return marshaled;
        }
    }

    /// <summary>
    /// The verification argument and the tag read back are compared, and a mismatched tag throws;
    /// call ValidateLayout first to also check the size.
    /// </summary>
    public static TOutput UnpackValue<TOutput>(MarshaledData marshaled, int verification)
        where TOutput : struct
    {
        // The tag offset comes from the stored Size, not from TOutput. A block packed from a
        // different struct is therefore decoded through TOutput's layout before the tag check gets
        // to reject it.
        int structure_size = marshaled.Size;
        TOutput result = new TOutput();
        unsafe {
            byte* block_address_bytes = &marshaled.DataBlock;
            // The struct is read first. If the tag then mismatches, this result is discarded and
            // the exception is thrown instead.
            result = (TOutput)Marshal.PtrToStructure((IntPtr)block_address_bytes, typeof(TOutput));
            byte[] verification_int_bytes = new byte[4];
            Marshal.Copy((IntPtr)(block_address_bytes + structure_size), verification_int_bytes, 0, verification_int_bytes.Length);
            Int32 actual_int = BitConverter.ToInt32(verification_int_bytes, 0);
            if (actual_int != verification)
                throw new MarshalingException("data type mismatch");
            return result;
        }
    }

    /// <summary>
    /// Pure pointer arithmetic: the result is marshaled_address plus 4 bytes, and nothing is read
    /// from memory.
    /// </summary>
    public static unsafe IntPtr GetDataPointer(IntPtr marshaled_address)
    {
        byte* block_address_bytes = (byte*)marshaled_address;
        return (IntPtr)(block_address_bytes + 4);
    }

    /// <summary>
    /// Checks in order: first the marshaled size of TMarshaledData against the stored Size, then
    /// the tag at that offset. A size mismatch is therefore reported before any tag is read.
    /// </summary>
    public static void ValidateLayout<TMarshaledData>(ref MarshaledData marshaled, int type)
        where TMarshaledData : struct
    {
        int data_structure_size = Marshal.SizeOf(typeof(TMarshaledData));
        if (data_structure_size != marshaled.Size)
            throw new MarshalingException("structure size mismatch");

        // The offset is the computed size, which the previous check has made equal to
        // marshaled.Size.
        int actual_type = ExtractTypeFromMarshalledData(marshaled, data_structure_size);
        if (type != actual_type)
            throw new MarshalingException("data type mismatch");
    }
}

/// <summary>
/// Pins a managed object, such as the byte array ClassifierSession passes, so native code can read
/// it through DataPointer. The pin lasts until Dispose.
/// </summary>
internal class PinnedBuffer : IDisposable
{
    readonly GCHandle gc_handle_;
    private IntPtr mem_block_address_;

    internal PinnedBuffer(object array)
    {
        // GCHandle.Alloc with Pinned throws for objects with non-blittable content, so only
        // objects such as arrays of primitives can be passed.
        gc_handle_ = GCHandle.Alloc(array, GCHandleType.Pinned);
        mem_block_address_ = gc_handle_.AddrOfPinnedObject();
    }

    internal IntPtr DataPointer
    {
        get { return mem_block_address_; }
        private set { mem_block_address_ = value; }
    }

    public void Dispose()
    {
        // A zero address marks the buffer as released, so repeated Dispose calls free the handle
        // only once.
        if (mem_block_address_ == IntPtr.Zero)
            return;

        gc_handle_.Free();
        mem_block_address_ = IntPtr.Zero;
    }
}

/// <summary>
/// Images here are treated as 3 bytes per pixel, with rows Stride bytes apart. Float coordinates
/// are fractions that get multiplied by the pixel width and height.
/// </summary>
public static class ImageConverter
{
    public static Analysis.Bricks.SafeImage ToSafeImage(ImageData image)
    {
        // Timestamp ticks are passed as an unsigned 64-bit value. ToImageData turns Time back into
        // a DateTime from the same ticks.
        return new Analysis.Bricks.SafeImage(image.Data, image.Width, image.Height, image.Stride, (UInt64)image.Timestamp.Ticks);
    }

    /// <summary>
    /// Rebuilds a tightly packed buffer: from each row, which is Stride bytes long, only Width*3
    /// bytes are copied, so any padding is dropped.
    /// </summary>
    public static ImageData ToImageData(Analysis.Bricks.SafeImage image)
    {
        byte[] rgb = new byte[image.Width * image.Height * 3];
        int i = 0;
        int j = 0;
        var row_stride = image.Width * 3;
        for (int y = 0; y < image.Height; ++y)
        {
            for (int x = 0; x < row_stride; ++x)
            {
                // Example: Width 10 and Stride 32 give row_stride 30. On row 2 the source index j
                // runs from 64 to 93 and the destination index i from 60 to 89.
                j = y * image.Stride + x;
                i = y * image.Width * 3 + x;
                rgb[i] = image[j];
            }
        }

        return new ImageData(image.Width, image.Height, rgb, new DateTime((long)image.Time), 24, 0);
    }

    /// <summary>
    /// Region edges are fractions, scaled by the target's size and truncated. Example with target
    /// width 640: Left 0.25 and Right 0.5 give columns 160 to 319, with the right edge excluded.
    /// </summary>
    static public void CopyRegion(Analysis.Bricks.SafeImage target, Analysis.Bricks.SafeImage source, System.Windows.Rect region)
    {
        int left = (int)(region.Left * target.Width);
        int top = (int)(region.Top * target.Height);
        int right = (int)(region.Right * target.Width);
        int bottom = (int)(region.Bottom * target.Height);

        int target_index;
        int src_index = 0;
        for (int y = top; y < bottom; ++y)
        {
            for (int x = left; x < right; ++x)
            {
                // Source and target share pixel coordinates and differ only in stride, so the
                // source must cover every pixel of the region. The region must lie within 0 to 1,
                // because indices are used as computed.
                src_index = y * source.Stride + x * 3;
                target_index = y * target.Stride + x * 3;

                target[target_index] = source[src_index];
                target[target_index + 1] = source[src_index + 1];
                target[target_index + 2] = source[src_index + 2];
            }
        }
    }

    /// <summary>
    /// Scans the three bytes of every pixel and returns the largest; an image with no pixels
    /// returns 0. Here x counts rows and y counts columns, and padding past Width*3 in each row is
    /// not read.
    /// </summary>
    static public byte FindMaxChannelValue(Analysis.Bricks.SafeImage image)
    {
        int cols = image.Width;
        int rows = image.Height;
        int offs = 0;
        byte maximum = 0;
        for (int x = 0; x < rows; ++x)
        {
            for (int y = 0; y < cols; ++y)
            {
                offs = x * image.Stride + y * 3;
                var current = image[offs];
                if (current > maximum)
                    maximum = current;
                current = image[offs + 1];
                if (current > maximum)
                    maximum = current;
                current = image[offs + 2];
                if (current > maximum)
                    maximum = current;
            }
        }
        return maximum;
    }

    public static float Lerp(float min, float max, float amount)
    {
        float range = (max - min) * 2;
        float scaled_amount = amount - 0.5f;//make even distribution around midpoint
        return max + range * scaled_amount;
    }

    /// <summary>
    /// Copies Count points through the contour indexer into a new array; an empty contour yields an
    /// empty array.
    /// </summary>
    public static FloatPoint[] ToContourPoints(Analysis.Bricks.SafeContour contour)
    {
        var count = contour.Count;
        var result = new FloatPoint[count];
        for (int i = 0; i < count; ++i)
            result[i] = contour[i];

        return result;
    }

    /// <summary>
    /// Multiplies each normalized coordinate by the pixel size and truncates toward zero. Example:
    /// 0.5 and 0.25 in a 640 by 480 image give (320, 120).
    /// </summary>
    public static ShortPoint Convert(FloatPoint point, int width, int height)
    {
        ShortPoint point_s;

        point_s.X = (short)(point.X * width);
        point_s.Y = (short)(point.Y * height);

        return point_s;
    }

    /// <summary>
    /// Location and Size are scaled and truncated separately. Example: X 0.1 and Width 0.3 at width
    /// 640 give X 64 and Width 192.
    /// </summary>
    public static ShortRegion Convert(FloatRegion rectangle, Int32 width, Int32 height)
    {
        ShortRegion rect;

        rect.Location.X = (short)(rectangle.Location.X * width);
        rect.Location.Y = (short)(rectangle.Location.Y * height);
        rect.Size.Width = (short)(rectangle.Size.Width * width);
        rect.Size.Height = (short)(rectangle.Size.Height * height);

        return rect;
    }

    /// <summary>
    /// Copies the pixel values as they are into a WPF Rect, without scaling back to fractions.
    /// </summary>
    public static System.Windows.Rect ToRect(ShortRegion rect)
    {
        return new System.Windows.Rect(rect.Location.X, rect.Location.Y, rect.Size.Width, rect.Size.Height);
    }

    /// <summary>
    /// Narrows the double fields to float without rescaling, so the Rect must already hold the
    /// units that the FloatRegion's user expects.
    /// </summary>
    public static FloatRegion FromRect(System.Windows.Rect rect)
    {
        return new FloatRegion()
        {
            Location = new FloatPoint() { X = (float)rect.X, Y = (float)rect.Y },
            Size = new FloatSize() { Width = (float)rect.Width, Height = (float)rect.Height }
        };
    }
}
