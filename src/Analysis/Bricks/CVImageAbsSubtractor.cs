/*
 * Adds native instance creation to BinaryProcessor, whose ConvertResult wraps results; opt is read
 * as ElementFlag, its first type argument.
 */
using System;

namespace Analysis.Bricks
{
    public sealed class CVImageAbsSubtractor : BinaryProcessor
    {
        protected override unsafe IntPtr CreateNativeInstance(RawValue* opt)
        {
            IntPtr cptr = new IntPtr();
            NativeBricksMethods.CreateCVImageAbsSubtractor(ref cptr, (ElementFlag*)(opt));

            return cptr;
        }
    }
}
