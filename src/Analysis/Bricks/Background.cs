/*
 * Turns the native update result pointer into a SafeBackgroundResult by reading it as a BufferRef
 * and copying that struct.
 */
using Gardalor;
using System.Windows;

namespace Analysis.Bricks
{
    public abstract class Background : Updatable<ShapePoint, NativeUpdateArgs, BufferRef>
    {
        protected override unsafe SafeData<BufferRef> ConvertResult(IdOwner* resptr)
        {
            BufferRef* t =(BufferRef*)resptr;
            return new SafeBackgroundResult(*t);
        }
    }
}
