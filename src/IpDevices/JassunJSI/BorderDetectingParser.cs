/*
 * Hooks MPEG-4 preprocessing into the frame assembler: a chunk whose first byte is 'f' flushes
 * assembled data and returns false, and any other chunk returns true.
 */
using Gardalor;

namespace IpDevices.JassunJSI
{
    internal class BorderDetectingParser : FrameAssembler3
    {
        public BorderDetectingParser(IBytesMemoryManager bytesMemoryManager)
            : base(bytesMemoryManager) { }

        protected override bool PreprocessMpeg4Data(byte[] buffer, int offset, int bufferSize)
        {
            if (buffer[offset] == 102) // 102 == 'f'
            {
                Flush();
                return false;
            }
            return true;
        }
    }
}
