/*
 * Generic base for native components that are fed with Update and read with GetResult. Update
 * turns the input struct into a tagged data block, pins it only for the native call and keeps the
 * UpdateState that call returns, which GetState then reports. GetResult pins a default OUTPT block
 * under another tag, lets the native side fill it, validates it and passes the payload pointer to
 * the subclass's ConvertResult. The subclasses that follow create their native instances through
 * factory methods, each casting the options pointer to its own option type.
 */
using System;
using System.Runtime.InteropServices;

namespace Analysis.Bricks
{
    public abstract class Updatable<OPT, INPT, OUTPT> : Initializable<OPT>
        where OPT : struct
        where INPT : struct
        where OUTPT : struct
    {
        /// <summary>
        /// resptr points into a block that is unpinned as soon as GetResult returns, so
        /// implementations must copy what they need and not keep the pointer.
        /// </summary>
        unsafe protected abstract SafeData<OUTPT> ConvertResult(IdOwner* resptr);

        /// <summary>
        /// Last state returned by the native Update; Preparing until the first Update that returns
        /// normally.
        /// </summary>
        protected UpdateState state;

        protected Updatable()
        {
            this.state = UpdateState.Preparing;
        }

        /// <summary>
        /// Запускает процесс обработки.
        /// </summary>
        /// <param name="data">Параметры запуска</param>
        unsafe virtual public void Update(SafeData<INPT> data)
        {
            // The block is pinned so its address cannot move while native code reads it.
            GCHandle datahandle = GCHandle.Alloc(MarshalHelper.ToDataBlock(data.Target, NativeConstants.Code284225776), GCHandleType.Pinned);

            try
            {
                // Native code receives the address that GetPayloadAddress derives from the pinned
                // block, not the block's own address.
                ElementNode* input = (ElementNode*)MarshalHelper.GetPayloadAddress(datahandle.AddrOfPinnedObject());
                // If the native call throws, state keeps its previous value.
                state = NativeInvokers.Update(this.NativeHandle, input);
            }
            finally
            {
                // Freeing in finally unpins the block even when the call fails; native code must
                // not keep the input pointer after it returns.
                datahandle.Free();
            }
        }

        /// <summary>
        /// Возвращает информацию о состоянии обработчика.
        /// </summary>
        virtual public UpdateState GetState()
        {
            return state;
        }

        /// <summary>
        /// Возвращает результат обработки.
        /// </summary>
        virtual unsafe public SafeData<OUTPT> GetResult()
        {
            // A default OUTPT gives the native side a block of the result's size to write into.
            OUTPT dummy = new OUTPT();
            var dummyHandle = MarshalHelper.ToDataBlock(dummy, NativeConstants.Code536805376);
            GCHandle dummyHandleGC = GCHandle.Alloc(dummyHandle, GCHandleType.Pinned);

            try
            {
                var resptr = (IdOwner*)MarshalHelper.GetPayloadAddress(dummyHandleGC.AddrOfPinnedObject());

                NativeInvokers.GetUpdateResult(this.NativeHandle, resptr);
                // Uses the same tag as ToDataBlock above, so the filled block is checked against
                // the tag it was created with before conversion.
                MarshalHelper.ValidateDataBlock<OUTPT>(ref dummyHandle, NativeConstants.Code536805376);
                // The return value is computed before the finally block runs, so ConvertResult
                // still reads a pinned block.
                return ConvertResult(resptr);
            }
            finally
            {
                dummyHandleGC.Free();
            }
        }
    }

}

namespace Analysis.Bricks
{
    /// <summary>
    /// Produces extraction of rectangles from zone.
    /// </summary>
    public sealed class CVRectExtractor : Processor<ElementShort, ColouredSpan, SegmentContour>
    {
        unsafe override protected IntPtr CreateNativeInstance(RawValue* opt)
        {
            IntPtr handle;
            handle = default(IntPtr);
            // The factory writes the new native handle through ref; if it leaves it unset, the
            // returned handle stays zero.
            NativeBricksMethods.CreateCVRectExtractor(ref handle, (ElementShort*)opt);
            return handle;
        }

        unsafe override protected SafeData<SegmentContour> ConvertResult(IdHolder* resptr)
        {
            // Reinterprets the result pointer as SegmentContour, so the native result must have
            // that layout.
            var res = (SegmentContour*)resptr;
            return new SafeRectExtractorResult(*res);
        }
    }

    /// <summary>
    /// Performs clusterig of contours using CV implementations.
    /// </summary>
    public sealed class CVClustererContours : Clusterer
    {
        unsafe override protected IntPtr CreateNativeInstance(RawValue* opt)
        {
            IntPtr handle;
            handle = default(IntPtr);
            // The options pointer is passed to the factory as ClustererOptions.
            NativeBricksMethods.CreateCVClustererContours(ref handle, (ClustererOptions*)opt);
            return handle;
        }
    }

    /// <summary>
    /// Produces processing contours intersections.
    /// </summary>
    public class CVContourIntersectionProcessor : ContourIntersectionProcessor
    {
        unsafe override protected IntPtr CreateNativeInstance(RawValue* opt)
        {
            IntPtr handle;
            handle = default(IntPtr);
            // The options pointer is passed to the factory as ElementOnly.
            NativeBricksMethods.CreateCVContourIntersectionProcessor(ref handle, (ElementOnly*)opt);
            return handle;
        }
    }

    public sealed class CustomFloatImageUpdaterBlock : FloatImageUpdater<RegionIndex>
    {
        unsafe override protected IntPtr CreateNativeInstance(RawValue* opt)
        {
            IntPtr handle;
            handle = default(IntPtr);
            // Creates the instance with CreateCustomDepthMapSmootherBlock, passing the options as
            // RegionIndex.
            NativeBricksMethods.CreateCustomDepthMapSmootherBlock(ref handle, (RegionIndex*)opt);
            return handle;
        }
    }
}
