using Gardalor;

namespace IpDevices.JassunJSI
{
    internal class BorderDetectingParser : FrameAssembler3
    {
        public BorderDetectingParser(IBytesMemoryManager bytesMemoryManager)
            : base(bytesMemoryManager) { }

        /// <summary>
        /// A chunk whose first byte is 'f' flushes the buffer after its header and yields no frame.
        /// </summary>
        protected override bool PerformCoreFrameTypeAction(byte[] buffer, int offset, int bufferSize)
        {
            if (buffer[offset] == 102) // 102 == 'f'
            {
                FlushBufferAfterHeader();
                return false;
            }
            return true;
        }
    }
}
