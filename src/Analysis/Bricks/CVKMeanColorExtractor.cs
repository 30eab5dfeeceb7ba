/*
 * Creates a native KMean color extractor from ElementHolder options and wraps each IndexedEntry
 * result in SafeKMeanResult.
 */
using System;

namespace Analysis.Bricks
{
    public sealed class CVKMeanColorExtractor : Processor<ElementHolder, SizedEntry, IndexedEntry>
    {
        protected override unsafe SafeData<IndexedEntry> ConvertResult(IdHolder* resptr)
        {
            var res = (IndexedEntry*)resptr;
            return new SafeKMeanResult(*res);
        }

        protected override unsafe IntPtr CreateNativeInstance(RawValue* opt)
        {
            IntPtr cptr = new IntPtr();
            // The returned handle is whatever the factory wrote into cptr, or IntPtr.Zero if it
            // wrote nothing.
            NativeBricksMethods.CreateCVKMeanColorExtractor(ref cptr, (ElementHolder*)(opt));

            return cptr;
        }
    }
}
