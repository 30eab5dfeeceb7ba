/*
 * A frame worker whose frame timeout starts at InitialBackoffMs, 1000 ms, instead of 15000 ms.
 */
namespace Basic
{
    public class DefaultFrameReader : FrameStreamWorker
    {
        public DefaultFrameReader()
        {
            FrameTimeoutMs = InitialBackoffMs;
        }
    }
}
